/*
 * A holder contact summary with separate name parts, a combined Name and an email. All default to
 * empty strings.
 */
namespace BririNia.Application.Features.Persons;

public class HolderContactSimpleDto
{
    public int Id { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
}
