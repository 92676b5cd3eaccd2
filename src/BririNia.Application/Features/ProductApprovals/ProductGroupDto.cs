/*
 * Product group node with a parent id and a nullable child list, so groups can form a tree.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ProductGroupDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public int? ParentId { get; set; }
    public List<ProductGroupDto>? Children { get; set; }
    public string? EnName { get; set; }
}
