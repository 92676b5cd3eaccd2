/*
 * Batch read returning a category-count summary for each requested product group id.
 */
namespace BririNia.Application.Features.ProductGroups;

public interface IProductGroupCategorySummaryQuery
{
    Task<List<ProductGroupCategorySummaryDto>> GetProductGroupsCategorySummaryAsync(List<int> productGroupIds, CancellationToken cancellationToken);
}
