/*
 * Row of a person list with names, emails, company name, several per-person counts and an Employee
 * flag. Email and CompanyName default to empty strings rather than null.
 */
namespace BririNia.Application.Features.Persons;

public class PersonListDto
{
    public int Id { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? PrivateEmail { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public int ProjectCount { get; set; }
    public int ControlProjectCount { get; set; }
    public int ProductApprovalCount { get; set; }
    public int ProductCount { get; set; }
    public int ContactCount { get; set; }
    public bool Employee { get; set; }
}
