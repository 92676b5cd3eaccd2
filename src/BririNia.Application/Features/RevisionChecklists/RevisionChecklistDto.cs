/*
 * Checklist read view with its approval, creation details, internal note, active flag, nullable
 * completion time and completer, and sections, which start as an empty list.
 */
using BririNia.Application.Common.Contracts;

namespace BririNia.Application.Features.RevisionChecklists;

public class RevisionChecklistDto
{
    public int Id { get; set; }
    public int ApprovalId { get; set; }
    public ApprovalDto? Approval { get; set; }
    public string? Title { get; set; }
    public DateTime CreatedDate { get; set; }
    public string? CreatedBy { get; set; }
    public string? InternalNote { get; set; }
    public bool IsActive { get; set; }
    public DateTime? CompletedAt { get; set; }
    public string? CompletedBy { get; set; }
    public List<RevisionChecklistSectionDto> Sections { get; set; } = [];
}
