/*
 * A discipline as read, with its standards and scopes in lists that start empty rather than null;
 * ApprovalStandardDto can point back to a discipline, so the two can nest.
 */
using BririNia.Application.Features.Lookup;

namespace BririNia.Application.Features.ApprovalDisciplines;

public class ApprovalDisciplineDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public List<ApprovalStandardDto> ApprovalStandards { get; set; } = [];
    public List<ScopeDto> Scopes { get; set; } = [];
    public string? EnName { get; set; }
    public int? MinApprovalNumber { get; set; }
    public int? MaxApprovalNumber { get; set; }
}
