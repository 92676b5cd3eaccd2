/*
 * The header of a checklist for one approval: title, creator, internal note, an active flag, and a
 * completion time and person that stay null until they are set.
 */
namespace BririNia.Domain.Model;

public class RevisionChecklist
{
    public int Id { get; set; }

    public int ApprovalId { get; set; }
    public Approval? Approval { get; set; }

    public string? Title { get; set; }

    public DateTime CreatedDate { get; set; }
    public string? CreatedBy { get; set; }

    public string? InternalNote { get; set; }

    public bool IsActive { get; set; }

    public DateTime? CompletedAt { get; set; }
    public string? CompletedBy { get; set; }
}
