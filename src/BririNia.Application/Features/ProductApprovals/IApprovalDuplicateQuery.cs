/*
 * Lists the duplicate links for one approval id.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IApprovalDuplicateQuery
{
    Task<List<ApprovalDuplicateDto>> GetDuplicatesAsync(int approvalId, CancellationToken cancellationToken);
}
