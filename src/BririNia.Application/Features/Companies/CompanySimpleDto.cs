/*
 * Id and name of a company, as the audit lookup returns them.
 */
namespace BririNia.Application.Features.Companies;

public class CompanySimpleDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
