/*
 * Gets the document storage context of one approval by id.
 */
namespace BririNia.Application.Features.Documents;

public interface IApprovalDocumentStorageContextQuery
{
    Task<ApprovalDocumentStorageContext> GetAsync(int approvalId, CancellationToken cancellationToken);
}
