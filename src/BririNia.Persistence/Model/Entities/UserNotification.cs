using BririNia.Domain.Model;

namespace BririNia.Persistence.Model.Entities;

/// <summary>
/// Base for per-recipient notification rows fanned out from the two notification
/// sources (ProductApprovalRevisionPortfolioMessage and RevisionChecklistTaskMessage).
/// Actor values, approval label/name, and a body snippet are stored on the row
/// so its display never depends on a live join back to the source comment.
/// </summary>
public abstract class UserNotification
{
    public int Id { get; set; }

    public int RecipientEmployeeId { get; set; }
    public Employee? RecipientEmployee { get; set; }

    /// <summary>
    /// The employee who caused the notification. Null when the author is not an employee.
    /// </summary>
    public int? ActorEmployeeId { get; set; }
    public Employee? ActorEmployee { get; set; }

    public string Type { get; set; }

    public int ProductApprovalId { get; set; }
    public ProductApproval? ProductApproval { get; set; }

    public required string ApprovalLabel { get; set; }
    public required string ApprovalName { get; set; }

    /// <summary>
    /// Name of the author / actor.
    /// </summary>
    public required string ActorDisplayName { get; set; }

    public required string NoteSnippet { get; set; }

    /// <summary>Null = unread.</summary>
    public DateTime? ReadAt { get; set; }

    public DateTime CreatedAt { get; set; } = TimeProvider.System.GetUtcNow().UtcDateTime;
}

public class RevisionPortfolioMessageNotification : UserNotification
{
    public int RevisionPortfolioMessageId { get; set; }
    public ProductApprovalRevisionPortfolioMessage? RevisionPortfolioMessage { get; set; }
}

public class RevisionChecklistMessageNotification : UserNotification
{
    public int RevisionChecklistTaskMessageId { get; set; }
    public RevisionChecklistTaskMessage? RevisionChecklistTaskMessage { get; set; }
}
