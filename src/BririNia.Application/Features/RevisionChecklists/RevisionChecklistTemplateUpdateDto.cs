/*
 * Whole template input taken by both template create and update: approval type, name, description,
 * external title and description, and sections.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.RevisionChecklists;

public class RevisionChecklistTemplateUpdateDto
{
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? ExternalTitle { get; set; }
    public string? ExternalDescription { get; set; }
    public List<RevisionChecklistTemplateSectionDto> Sections { get; set; } = [];
}
