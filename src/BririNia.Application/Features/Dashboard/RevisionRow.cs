/*
 * Pairs an approval with its checklist data and derives expiry figures from it, fixing now at
 * construction.
 */
namespace BririNia.Application.Features.Dashboard;

// An approval of a revision portfolio with its latest checklist's progress (and, where asked, its sections and tasks).
public sealed class RevisionRow(
    RevisionApprovalRow approval,
    RevisionChecklistSummaryRow? checklistSummary,
    RevisionChecklistDetail? checklistDetail,
    DateTime now)
{
    public RevisionApprovalRow Approval { get; } = approval;
    public RevisionChecklistSummaryRow? ChecklistSummary { get; } = checklistSummary;
    public RevisionChecklistDetail? ChecklistDetail { get; } = checklistDetail;
    /// <summary>
    /// Whole days between the two dates, ignoring time: a valid-to date three days after now gives
    /// 3, past dates go negative, and no date gives null.
    /// </summary>
    public int? DaysToExpiry { get; } = (approval.ValidToDate?.Date - now.Date)?.Days;

    public bool UnderRevision => Approval.UnderRevision;
    public bool IsWaitingForReply => Approval.IsWaitingForReply;
    public bool HasIncompleteChecklist => ChecklistSummary is { RevisionChecklistId: not null, CompletedAt: null };

    /// <summary>
    /// A null valid-to date compares false, so it never counts as expired.
    /// </summary>
    public bool IsExpired(DateTime today) => Approval.ValidToDate < today;

    /// <summary>
    /// Both ends are inclusive; a null valid-to date gives false.
    /// </summary>
    public bool IsDueWithin(DateTime today, DateTime end) => Approval.ValidToDate >= today && Approval.ValidToDate <= end;
}
