/*
 * A category name paired with its count.
 */
namespace BririNia.Application.Features.ProductGroups;

public class CategoryCountDto
{
    public string? Category { get; set; }
    public int Count { get; set; }
}
