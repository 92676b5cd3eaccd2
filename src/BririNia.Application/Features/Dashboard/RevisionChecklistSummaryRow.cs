/*
 * Progress counts for an approval's checklist; RevisionRow calls it incomplete only when
 * RevisionChecklistId is set and CompletedAt is null, and the current section may be unknown.
 */
namespace BririNia.Application.Features.Dashboard;

// The progress of one revision checklist of an approval.
public sealed class RevisionChecklistSummaryRow
{
    public int ApprovalId { get; set; }
    public int? RevisionChecklistId { get; set; }
    public DateTime? CompletedAt { get; set; }
    public int TotalTasks { get; set; }
    public int CompletedTasks { get; set; }
    public int OverdueTasks { get; set; }
    public int? CurrentSectionNumber { get; set; }
    public string? CurrentSectionTitle { get; set; }
}
