/*
 * Task input inside a section: internal and external description, owner and assignee, dates, three
 * notes, approval and requirement flags, template, lock and not-relevant flags, and an Order
 * position.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public class RevisionChecklistTaskCreateDto
{
    public int Id { get; set; }
    public string Description { get; set; } = string.Empty;
    public string? ExternalDescription { get; set; }
    public bool IsInternal { get; set; }
    public string? Owner { get; set; }
    public string? OwnerEmail { get; set; }
    public DateTime? OwnerDate { get; set; }
    public string? AssignedTo { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? CompletedAt { get; set; }
    public string? InternalNote { get; set; }
    public string? ProjectLeaderNote { get; set; }
    public string? CustomerNote { get; set; }
    /// <summary>
    /// The two approved flags sit beside separate Requires flags, so whether an approval is given
    /// is recorded apart from whether it is required.
    /// </summary>
    public bool ProjectLeaderApproved { get; set; }
    public bool QualityAssurerApproved { get; set; }
    public bool RequiresDocument { get; set; }
    public bool RequiresProjectLeaderApproval { get; set; }
    public bool RequiresQualityAssurerApproval { get; set; }
    public bool IsFromTemplate { get; set; }
    public bool IsLocked { get; set; }
    public bool IsNotRelevant { get; set; }
    public int Order { get; set; }
}
