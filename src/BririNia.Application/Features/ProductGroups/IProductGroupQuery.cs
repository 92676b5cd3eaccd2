/*
 * Returns all product groups as DTOs in one list, unpaged and unfiltered.
 */
using BririNia.Application.Features.ProductApprovals;

namespace BririNia.Application.Features.ProductGroups;

public interface IProductGroupQuery
{
    Task<List<ProductGroupDto>> GetProductGroupsAsync(CancellationToken cancellationToken);
}
