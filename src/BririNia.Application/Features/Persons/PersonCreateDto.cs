/*
 * Input for creating a person: both names default to empty strings, the contact fields and comment
 * are optional, and LogonAccess defaults to false.
 */
namespace BririNia.Application.Features.Persons;

public class PersonCreateDto
{
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? PrivateEmail { get; set; }
    public string? Comment { get; set; }
    public bool LogonAccess { get; set; }
}
