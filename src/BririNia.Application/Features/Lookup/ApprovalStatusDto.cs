/*
 * An approval status lookup row: an id and an optional name.
 */
namespace BririNia.Application.Features.Lookup;

public class ApprovalStatusDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
