/*
 * An address type as an id and a name that is empty by default.
 */
namespace BririNia.Application.Features.Addresses;

public class AddressTypeDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
