/*
 * Input for creating or updating an approval discipline; every field is nullable, including both
 * approval number bounds.
 */
namespace BririNia.Application.Features.ApprovalDisciplines;

public class ApprovalDisciplineCreateUpdateDto
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? EnName { get; set; }
    public int? MinApprovalNumber { get; set; }
    public int? MaxApprovalNumber { get; set; }
}
