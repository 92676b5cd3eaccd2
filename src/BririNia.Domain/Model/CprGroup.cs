/*
 * A lookup row with an id and an optional name.
 */
namespace BririNia.Domain.Model;

public class CprGroup
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
