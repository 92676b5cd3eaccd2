/*
 * Checklist list criteria, all nullable so any subset can be set: approval, status, creation date
 * range and author, approval type, number and name, and the project leader by id, user name, email
 * or name.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.RevisionChecklists;

public class RevisionChecklistFilterDto
{
    public int? ApprovalId { get; set; }
    public int? StatusId { get; set; }
    public DateTime? CreatedFromDate { get; set; }
    public DateTime? CreatedToDate { get; set; }
    public string? CreatedBy { get; set; }
    public ApprovalTypeId? ApprovalTypeId { get; set; }
    public string? ApprovalNumber { get; set; }
    public string? ApprovalName { get; set; }
    public int? ProjectLeaderEmployeeId { get; set; }
    public string? ProjectLeaderUserName { get; set; }
    public string? ProjectLeaderEmail { get; set; }
    public string? ProjectLeaderName { get; set; }
}
