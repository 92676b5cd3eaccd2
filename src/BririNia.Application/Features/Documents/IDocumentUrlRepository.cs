/*
 * Publishes an absolute document URL for an approval by id.
 */
namespace BririNia.Application.Features.Documents;

public interface IDocumentUrlRepository
{
    Task PublishAsync(int approvalId, string absoluteUrl, CancellationToken cancellationToken);
}
