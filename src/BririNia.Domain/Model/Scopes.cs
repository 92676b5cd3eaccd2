/*
 * A named scope belonging to an approval discipline through its id.
 */
namespace BririNia.Domain.Model;

public class Scopes
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public int ApprovalDisciplineId { get; set; }
}
