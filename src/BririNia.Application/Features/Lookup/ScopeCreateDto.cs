/*
 * The input for a new scope: an optional name and its approval discipline id.
 */
namespace BririNia.Application.Features.Lookup;

public class ScopeCreateDto
{
    public string? Name { get; set; }
    public int ApprovalDisciplineId { get; set; }
}
