/*
 * A numbered section within a checklist template, with optional internal and external titles, a
 * lock flag and a list of tasks that starts empty.
 */
namespace BririNia.Persistence.Model.Entities;

public class RevisionChecklistTemplateSection
{
    public int Id { get; set; }

    public RevisionChecklistTemplate? RevisionChecklistTemplate { get; set; }
    public int RevisionChecklistTemplateId { get; set; }

    public int SectionNumber { get; set; }
    public string? Title { get; set; }

    public string? ExternalTitle { get; set; }
    public string? ExternalDescription { get; set; }

    public bool IsLocked { get; set; }

    public IList<RevisionChecklistTemplateTask> Tasks { get; set; } = [];
}
