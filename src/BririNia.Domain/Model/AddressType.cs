/*
 * Lookup entity pairing an integer id with a name.
 */
namespace BririNia.Domain.Model;

public class AddressType
{
    public int Id { get; set; }
    public string Name { get; set; }
}
