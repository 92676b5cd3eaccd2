/*
 * Minimal company row: id, name, org number and whether it is active.
 */
namespace BririNia.Application.Features.Companies;

public class CompanyListSimpleDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? OrgNumber { get; set; }
    public bool IsActive { get; set; }
}
