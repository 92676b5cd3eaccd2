/*
 * A named approval standard with optional description, optionally tied to one approval discipline.
 */
namespace BririNia.Domain.Model;

public class ApprovalStandard
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }

    public int? ApprovalDisciplineId { get; set; }
    public ApprovalDiscipline? ApprovalDiscipline { get; set; }
}
