/*
 * Links a person to a company by ids, with an optional company object and an email.
 */
namespace BririNia.Application.Features.Companies;

public class CompanyPersonDto
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public CompanyDto? Company { get; set; }
    public int PersonId { get; set; }
    public string? Email { get; set; }
}
