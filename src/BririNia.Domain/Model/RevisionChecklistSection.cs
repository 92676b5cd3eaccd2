/*
 * A numbered section of a revision checklist with internal and external titles and descriptions,
 * and flags for internal, from template, locked and not relevant. A section marked not relevant
 * removes all of its tasks from WhereRelevant queries.
 */
namespace BririNia.Domain.Model;

public class RevisionChecklistSection
{
    public int Id { get; set; }

    public int RevisionChecklistId { get; set; }
    public RevisionChecklist? RevisionChecklist { get; set; }

    public int SectionNumber { get; set; }

    public string Title { get; set; }
    public string? Description { get; set; }

    public string? ExternalTitle { get; set; }
    public string? ExternalDescription { get; set; }

    public bool IsInternal { get; set; }
    public bool IsFromTemplate { get; set; }
    public bool IsLocked { get; set; }
    public bool IsNotRelevant { get; set; }
}
