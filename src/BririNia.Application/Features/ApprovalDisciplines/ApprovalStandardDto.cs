/*
 * A standard as read, with its discipline id and, optionally, the discipline object itself.
 */
namespace BririNia.Application.Features.ApprovalDisciplines;

public class ApprovalStandardDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public ApprovalDisciplineDto? ApprovalDiscipline { get; set; }
    public int? ApprovalDisciplineId { get; set; }
}
