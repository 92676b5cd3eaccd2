/*
 * A Person subtype for certified individuals, adding birth date, postal address, a flag for
 * publishing the city and a country.
 */
namespace BririNia.Domain.Model;

public class CertifiedPerson : Person
{
    public DateTime? BirthDate { get; set; }

    public string? Address { get; set; }
    public string? ZipCode { get; set; }
    public string? City { get; set; }
    public bool? PublishCity { get; set; }

    public int? CountryId { get; set; }
    public Country? Country { get; set; }
}
