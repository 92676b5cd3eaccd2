/*
 * Lists the coverage links for one approval id.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IApprovalCoverageQuery
{
    Task<List<ApprovalCoverageDto>> GetCoveragesAsync(int approvalId, CancellationToken cancellationToken);
}
