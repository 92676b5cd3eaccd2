/*
 * Input for a new checklist on one approval: title, creator, internal note, and sections holding
 * their tasks.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public class RevisionChecklistCreateDto
{
    public int ApprovalId { get; set; }
    public string? Title { get; set; }
    public string? CreatedBy { get; set; }
    public string? InternalNote { get; set; }
    public List<RevisionChecklistSectionCreateDto> Sections { get; set; } = [];
}
