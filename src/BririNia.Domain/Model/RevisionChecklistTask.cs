/*
 * A task in a checklist section with an owner, an assignee, due and completion dates, three notes,
 * document and approval requirements, and an Order number. Two sign-offs, one by the project
 * leader and one by the quality assurer, are kept independently. ApplyApprovals records changes to
 * them along with who made each change and when. ActivateFirstPendingAssigneeTask lets each
 * assignee have at most one active task at a time.
 */
namespace BririNia.Domain.Model;

public class RevisionChecklistTask
{
    public int Id { get; set; }

    public int SectionId { get; set; }
    public RevisionChecklistSection? Section { get; set; }

    public string Description { get; set; }
    public string? ExternalDescription { get; set; }

    public bool IsInternal { get; set; }

    public string Owner { get; set; }
    public string OwnerEmail { get; set; }
    public DateTime? OwnerDate { get; set; }

    public string AssignedTo { get; set; }

    public DateTime? DueDate { get; set; }
    public DateTime? CompletedAt { get; set; }

    public string? InternalNote { get; set; }
    public string? ProjectLeaderNote { get; set; }
    public string? CustomerNote { get; set; }

    public bool ProjectLeaderApproved { get; set; }
    public string? ProjectLeaderApprovedBy { get; set; }
    public DateTime? ProjectLeaderApprovedAt { get; set; }

    public bool QualityAssurerApproved { get; set; }
    public string? QualityAssurerApprovedBy { get; set; }
    public DateTime? QualityAssurerApprovedAt { get; set; }

    public bool RequiresDocument { get; set; }
    public bool RequiresProjectLeaderApproval { get; set; }
    public bool RequiresQualityAssurerApproval { get; set; }

    public bool IsActive { get; set; }
    public bool IsFromTemplate { get; set; }
    public bool IsLocked { get; set; }
    public bool IsNotRelevant { get; set; }

    public int Order { get; set; }

    /// <summary>
    /// Both flags take the same time and approver when they change; each flag is compared and
    /// updated on its own.
    /// </summary>
    public void ApplyApprovals(
        bool projectLeaderApproved,
        bool qualityAssurerApproved,
        DateTime approvedAt,
        string approvedBy)
    {
        // The stamps are only touched when a flag flips. Sending true again keeps the first
        // approver and time, and turning a flag off clears its time and approver to null.
        if (projectLeaderApproved != ProjectLeaderApproved)
        {
            ProjectLeaderApproved = projectLeaderApproved;
            ProjectLeaderApprovedAt = projectLeaderApproved ? approvedAt : null;
            ProjectLeaderApprovedBy = projectLeaderApproved ? approvedBy : null;
        }

        if (qualityAssurerApproved != QualityAssurerApproved)
        {
            QualityAssurerApproved = qualityAssurerApproved;
            QualityAssurerApprovedAt = qualityAssurerApproved ? approvedAt : null;
            QualityAssurerApprovedBy = qualityAssurerApproved ? approvedBy : null;
        }
    }

    public static void ActivateFirstPendingAssigneeTask(IEnumerable<RevisionChecklistTask> tasks, string assignee)
    {
        // AssignedTo is compared ignoring case, so "Ola" and "ola" select the same tasks. Tasks of
        // other assignees are never touched.
        var assigneeTasks = tasks
            .Where(task => string.Equals(task.AssignedTo, assignee, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Pending means not completed and not marked not relevant. The first one is taken in input
        // order, not by Order. For example, with A completed and B and C pending, B becomes
        // active. If no task is pending, every task of the assignee becomes inactive.
        var firstPending = assigneeTasks.FirstOrDefault(task => task.CompletedAt == null && !task.IsNotRelevant);

        foreach (var task in assigneeTasks)
        {
            // The comparison is by reference, so only the chosen object stays active and every
            // other task of the assignee, completed ones included, is set inactive.
            task.IsActive = ReferenceEquals(task, firstPending);
        }
    }
}
