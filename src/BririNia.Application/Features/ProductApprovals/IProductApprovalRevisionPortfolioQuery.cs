/*
 * Reads the revision portfolio in three ways: a filtered list limited by the caller's access
 * scope, a single row by approval id, and an access check for one approval.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalRevisionPortfolioQuery
{
    Task<List<ProductApprovalRevisionPortfolioListDto>> GetProductApprovalRevisionPortfolioAsync(
        ProductApprovalRevisionPortfolioParams parameters,
        RevisionPortfolioQueryScope scope,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the list and the access check, this single-row read takes no access argument.
    /// </summary>
    Task<ProductApprovalRevisionPortfolioListDto?> GetProductApprovalRevisionPortfolioRowAsync(int approvalId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tells an absent approval apart from one this access cannot read, through the Exists and
    /// IsAccessible fields of the result.
    /// </summary>
    Task<RevisionPortfolioApprovalAccessResult> GetRevisionPortfolioApprovalAccessAsync(
        int approvalId,
        RevisionPortfolioAccess access,
        CancellationToken cancellationToken = default);
}
