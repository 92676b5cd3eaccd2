/*
 * Progress of one checklist section: its number and title, with total, completed and overdue task
 * counts.
 */
namespace BririNia.Application.Features.Dashboard;

public sealed class RevisionChecklistSectionRow
{
    public int RevisionChecklistId { get; set; }
    public int SectionNumber { get; set; }
    public string Title { get; set; } = string.Empty;
    public int TotalTasks { get; set; }
    public int CompletedTasks { get; set; }
    public int OverdueTasks { get; set; }
}
