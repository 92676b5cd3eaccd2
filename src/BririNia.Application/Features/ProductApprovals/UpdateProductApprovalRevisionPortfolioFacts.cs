namespace BririNia.Application.Features.ProductApprovals;

// The approvals to update, the requested project leaders that are active (id to their head of research), and the
// projects that the reading project leader manages.
public sealed record UpdateProductApprovalRevisionPortfolioFacts(
    IReadOnlyDictionary<int, ProductApprovalRevisionPortfolioApprovalFact> Approvals,
    IReadOnlyDictionary<int, int?> ActiveRequestedProjectLeaderIds,
    IReadOnlySet<int> ProjectLeaderProjectIds);
