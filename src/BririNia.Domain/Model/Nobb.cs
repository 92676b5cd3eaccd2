/*
 * Stores one Nobb number as text under its own integer id.
 */
namespace BririNia.Domain.Model;

public class Nobb
{
    public int Id { get; set; }
    public string Number { get; set; }
}
