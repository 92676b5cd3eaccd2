/*
 * A minimal officer shape: an id with first and last name.
 */
namespace BririNia.Application.Features.Persons;

public class ApprovalOfficerDto
{
    public int Id { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
}
