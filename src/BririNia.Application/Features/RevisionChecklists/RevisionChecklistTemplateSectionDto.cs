/*
 * Template section: number, internal and external titles, external description, lock flag, and its
 * tasks, starting as an empty list.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public class RevisionChecklistTemplateSectionDto
{
    public int SectionNumber { get; set; }
    public string? Title { get; set; }
    public string? ExternalTitle { get; set; }
    public string? ExternalDescription { get; set; }
    public bool IsLocked { get; set; }
    public List<RevisionChecklistTemplateTaskDto> Tasks { get; set; } = [];
}
