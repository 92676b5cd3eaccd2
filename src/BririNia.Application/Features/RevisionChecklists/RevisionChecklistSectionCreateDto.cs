/*
 * Section input shared by checklist create and update: number, internal and external title and
 * description, internal, template, lock and not-relevant flags, and its tasks.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public class RevisionChecklistSectionCreateDto
{
    public int Id { get; set; }
    public int SectionNumber { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? ExternalTitle { get; set; }
    public string? ExternalDescription { get; set; }
    public bool IsInternal { get; set; }
    public bool IsFromTemplate { get; set; }
    public bool IsLocked { get; set; }
    public bool IsNotRelevant { get; set; }
    public List<RevisionChecklistTaskCreateDto> Tasks { get; set; } = [];
}
