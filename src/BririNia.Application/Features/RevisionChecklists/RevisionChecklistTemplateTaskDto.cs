/*
 * Template task definition; Description starts empty, and unlike a created task's fixed DueDate,
 * DueDaysFromStart holds an optional day count.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public class RevisionChecklistTemplateTaskDto
{
    public string Description { get; set; } = string.Empty;
    public string? ExternalDescription { get; set; }
    public bool IsInternal { get; set; }
    public string? AssignedTo { get; set; }
    public bool ProjectLeaderApproved { get; set; }
    public bool QualityAssurerApproved { get; set; }
    public bool RequiresDocument { get; set; }
    public bool IsLocked { get; set; }
    public int Order { get; set; }
    public int? DueDaysFromStart { get; set; }
}
