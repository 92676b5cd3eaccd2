/*
 * A country with an id, a name and a code; both strings default to empty.
 */
namespace BririNia.Application.Features.Addresses;

public class CountryDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
}
