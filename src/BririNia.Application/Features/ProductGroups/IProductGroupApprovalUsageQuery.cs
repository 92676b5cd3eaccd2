/*
 * Two reads about one product group's ties to product approvals, both keyed by the group id.
 */
using BririNia.Application.Features.ProductApprovals;

namespace BririNia.Application.Features.ProductGroups;

public interface IProductGroupApprovalUsageQuery
{
    /// <summary>
    /// The result may be null, unlike the list read below.
    /// </summary>
    Task<ProductApprovalProductGroupCountDto?> GetProductApprovalProductGroupsAsync(int productGroupId, CancellationToken cancellationToken);
    Task<List<ProductGroupApprovalUsageDto>> GetProductGroupApprovalUsagesAsync(int productGroupId, CancellationToken cancellationToken);
}
