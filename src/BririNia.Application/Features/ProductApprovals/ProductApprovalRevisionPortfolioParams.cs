/*
 * Filters for the revision portfolio list: an optional head of research and revision officer,
 * approval types and product groups that start empty, an optional scope, and an
 * assigned-to-current-user flag.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ProductApprovals;

public class ProductApprovalRevisionPortfolioParams
{
    public int? HeadOfResearchId { get; set; }
    public int? RevisionOfficerId { get; set; }
    public List<ApprovalTypeId> ApprovalTypeIds { get; set; } = [];
    public List<int> ProductGroupIds { get; set; } = [];
    public RevisionPortfolioScope? Scope { get; set; }
    public bool AssignedToCurrentUser { get; set; }
}
