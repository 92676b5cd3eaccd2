/*
 * A group with an id and an optional name.
 */
namespace BririNia.Domain.Model;

public class Group
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
