/*
 * A standard lookup row: an id and an optional name.
 */
namespace BririNia.Application.Features.PersonApprovals;

public class StandardDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
