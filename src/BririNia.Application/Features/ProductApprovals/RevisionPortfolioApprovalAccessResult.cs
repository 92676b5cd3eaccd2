/*
 * Outcome of an access check. The three factories build (false, false) for missing, (true, true)
 * for accessible and (true, false) for inaccessible.
 */
namespace BririNia.Application.Features.ProductApprovals;

public sealed record RevisionPortfolioApprovalAccessResult(bool Exists, bool IsAccessible)
{
    public static RevisionPortfolioApprovalAccessResult Missing() => new(false, false);
    public static RevisionPortfolioApprovalAccessResult Accessible() => new(true, true);
    public static RevisionPortfolioApprovalAccessResult Inaccessible() => new(true, false);
}
