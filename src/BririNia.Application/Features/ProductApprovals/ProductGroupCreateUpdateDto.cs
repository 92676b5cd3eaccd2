/*
 * Name, optional parent id and EnName for creating or updating a product group.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ProductGroupCreateUpdateDto
{
    public string? Name { get; set; }
    public int? ParentId { get; set; }
    public string? EnName { get; set; }
}
