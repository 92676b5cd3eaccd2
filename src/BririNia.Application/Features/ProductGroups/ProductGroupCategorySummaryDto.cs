/*
 * Category counts and a total for one product group; CategoryCounts starts as an empty list.
 */
namespace BririNia.Application.Features.ProductGroups;

public class ProductGroupCategorySummaryDto
{
    public int ProductGroupId { get; set; }
    public string? ProductGroupName { get; set; }
    public List<CategoryCountDto> CategoryCounts { get; set; } = [];
    public int Total { get; set; }
}
