/*
 * Input for creating or updating a standard; its discipline id is nullable.
 */
namespace BririNia.Application.Features.ApprovalDisciplines;

public class ApprovalStandardCreateUpdateDto
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public int? ApprovalDisciplineId { get; set; }
}
