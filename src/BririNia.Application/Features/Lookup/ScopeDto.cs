/*
 * A scope with an optional name, tied to one approval discipline id.
 */
namespace BririNia.Application.Features.Lookup;

public class ScopeDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public int ApprovalDisciplineId { get; set; }
}
