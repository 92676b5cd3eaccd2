using BririNia.Application.Features.ProductApprovals;

namespace BririNia.Application.Features.RevisionChecklists;

// Whether an employee's revision portfolio access reaches the approval that a checklist belongs to.
public interface IRevisionChecklistAccessQuery
{
    Task<RevisionPortfolioApprovalAccessResult> GetRevisionPortfolioApprovalAccessAsync(
        int approvalId,
        RevisionPortfolioAccess access,
        CancellationToken cancellationToken = default);
}
