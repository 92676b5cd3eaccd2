/*
 * A product group with a name, an English name and an optional ParentId.
 */
namespace BririNia.Domain.Model;

public class ProductGroup
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? EnName { get; set; }
    public int? ParentId { get; set; }
}
