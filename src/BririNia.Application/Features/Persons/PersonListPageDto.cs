/*
 * One row of a paged person list; Id is nullable and Email, PrivateEmail and CompanyName may be
 * null.
 */
namespace BririNia.Application.Features.Persons;

public class PersonListPageDto
{
    public int? Id { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? PrivateEmail { get; set; }
    public string? CompanyName { get; set; }
    public int ContactCount { get; set; }
}
