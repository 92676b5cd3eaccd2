/*
 * Checklist update input; sections reuse the create DTO, and there is no creator field here.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public class RevisionChecklistUpdateDto
{
    public int ApprovalId { get; set; }
    public string? Title { get; set; }
    public string? InternalNote { get; set; }
    public List<RevisionChecklistSectionCreateDto> Sections { get; set; } = [];
}
