/*
 * Lists the documents of one approval by its id.
 */
namespace BririNia.Application.Features.Documents;

public interface IApprovalDocumentListQuery
{
    Task<List<DocumentListDto>> GetAsync(int approvalId, CancellationToken cancellationToken);
}
