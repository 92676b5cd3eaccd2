/*
 * Short approval summary inside a company: number, name, type id as a string, and status as both
 * id and optional object.
 */
using BririNia.Application.Features.Lookup;

namespace BririNia.Application.Features.Companies;

public class SimpleApprovalDto
{
    public int Id { get; set; }
    public string? Number { get; set; }
    public string? Name { get; set; }
    public string? ApprovalTypeId { get; set; }
    public int ApprovalStatusId { get; set; }
    public ApprovalStatusDto? ApprovalStatus { get; set; }
}
