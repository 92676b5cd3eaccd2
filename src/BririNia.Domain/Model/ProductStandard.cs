/*
 * A product standard, holding only an integer id and an optional name.
 */
namespace BririNia.Domain.Model;

public class ProductStandard
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
