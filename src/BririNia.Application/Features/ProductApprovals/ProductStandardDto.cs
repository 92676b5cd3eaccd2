/*
 * Id and optional name of a product standard.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ProductStandardDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
