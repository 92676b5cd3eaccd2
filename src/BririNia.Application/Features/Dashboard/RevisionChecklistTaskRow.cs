/*
 * One checklist task with its section, assignee, due and completion times, active flag and Order.
 * The project leader and the quality assurer each have one flag for whether their approval is
 * required and one for whether it was given.
 */
namespace BririNia.Application.Features.Dashboard;

public sealed class RevisionChecklistTaskRow
{
    public int RevisionChecklistId { get; set; }
    public int TaskId { get; set; }
    public int SectionNumber { get; set; }
    public string SectionTitle { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? AssignedTo { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? CompletedAt { get; set; }
    public bool ProjectLeaderApproved { get; set; }
    public bool QualityAssurerApproved { get; set; }
    public bool RequiresProjectLeaderApproval { get; set; }
    public bool RequiresQualityAssurerApproval { get; set; }
    public bool IsActive { get; set; }
    public int Order { get; set; }
}
