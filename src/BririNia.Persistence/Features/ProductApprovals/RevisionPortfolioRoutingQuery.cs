using BririNia.Domain.Model;
using BririNia.Domain.Utility;

namespace BririNia.Persistence.Features.ProductApprovals;

public static class RevisionPortfolioRoutingQuery
{
    // The approvals that the revision portfolio routes: all but those excluded from it.
    public static IQueryable<ProductApproval> ApplyRevisionPortfolioRouting(this IQueryable<ProductApproval> approvals)
    {
        return approvals.Where(approval => approval.RevisionPortfolioRoutingMode != RevisionPortfolioRoutingMode.ExcludedFromPortfolio);
    }

    // The routed approvals that are active: valid and not revoked.
    public static IQueryable<ProductApproval> ApplyActiveRevisionPortfolioRouting(this IQueryable<ProductApproval> approvals)
    {
        return approvals
            .ApplyRevisionPortfolioRouting()
            .Where(approval => approval.ApprovalStatusId == (int)ApprovalStatusId.Valid && approval.RevocedDate == null);
    }
}
