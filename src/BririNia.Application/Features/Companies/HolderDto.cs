/*
 * A holder's id, org number and name, with an email defaulting to empty.
 */
namespace BririNia.Application.Features.Companies;

public class HolderDto
{
    public int Id { get; set; }
    public string? OrgNumber { get; set; }
    public string? Name { get; set; }
    public string Email { get; set; } = string.Empty;
}
