/*
 * One template task within a section. It has a description, assignee text, an order, approval and
 * document flags, a lock flag and an optional due offset in days from the start.
 */
namespace BririNia.Persistence.Model.Entities;

public class RevisionChecklistTemplateTask
{
    public int Id { get; set; }

    public RevisionChecklistTemplateSection? RevisionChecklistTemplateSection { get; set; }
    public int RevisionChecklistTemplateSectionId { get; set; }

    public string Description { get; set; }

    public string? ExternalDescription { get; set; }

    public string? AssignedTo { get; set; }

    public int Order { get; set; }

    public bool ProjectLeaderApproved { get; set; }
    public bool QualityAssurerApproved { get; set; }
    public bool RequiresDocument { get; set; }
    public bool IsLocked { get; set; }

    public int? DueDaysFromStart { get; set; }

    /// <summary>
    /// Starts as true, so a new task is internal until it is set otherwise.
    /// </summary>
    public bool IsInternal { get; set; } = true;
}
