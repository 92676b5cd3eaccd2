/*
 * A GTIN number stored as text under its own integer id.
 */
namespace BririNia.Domain.Model;

public class Gtin
{
    public int Id { get; set; }
    public string Number { get; set; }
}
