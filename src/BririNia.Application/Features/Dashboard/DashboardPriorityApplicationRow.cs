/*
 * One application on a dashboard priority list, with its Guid id, type, applicant, submission time
 * and count of project leader assignments.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Dashboard;

public sealed class DashboardPriorityApplicationRow
{
    public Guid Id { get; set; }
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public string? ApprovalTypeCode { get; set; }
    public string ApplicantName { get; set; } = string.Empty;
    public DateTime SubmittedAt { get; set; }
    public int ProjectLeaderAssignmentCount { get; set; }
}
