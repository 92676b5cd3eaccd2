/*
 * A PersonDto extended with a certified person's birth date, address, country, private email,
 * company and company-contact links.
 */
using BririNia.Application.Features.Addresses;
using BririNia.Application.Features.Companies;
using BririNia.Application.Features.Persons;

namespace BririNia.Application.Features.PersonApprovals;

public class CertifiedPersonDto : PersonDto
{
    public DateTime? BirthDate { get; set; }
    public string? Address { get; set; }
    public string? ZipCode { get; set; }
    public string? City { get; set; }
    /// <summary>
    /// Nullable flag kept beside City; how null is read is up to the consuming code.
    /// </summary>
    public bool? PublishCity { get; set; }
    public int? CountryId { get; set; }
    public CountryDto? Country { get; set; }
    public string? PrivateEmail { get; set; }
    public CompanyDto? Company { get; set; }
    /// <summary>
    /// The companies this person is a contact for; an empty list by default, never null.
    /// </summary>
    public List<CompanyPersonDto> ContactForCompanies { get; set; } = [];
}
