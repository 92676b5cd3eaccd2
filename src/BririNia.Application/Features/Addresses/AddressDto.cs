/*
 * One address of a company, holding only the ids of its address type and country, whose names are
 * in AddressTypeDto and CountryDto.
 */
namespace BririNia.Application.Features.Addresses;

public class AddressDto
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public int AddressTypeId { get; set; }
    public string? Address1 { get; set; }
    public string? Address2 { get; set; }
    public string? ZipCode { get; set; }
    public string? City { get; set; }
    public int CountryId { get; set; }
}
