using BririNia.Domain.Utility;

namespace BririNia.Persistence.Model.Entities;

/// <summary>
/// A reusable revision-checklist template.
/// Holds a set of sections, each containing tasks.
/// </summary>
public class RevisionChecklistTemplate
{
    public int Id { get; set; }

    public ApprovalTypeId ApprovalTypeId { get; set; }

    public string Name { get; set; }

    public string? Description { get; set; }

    public string? ExternalTitle { get; set; }

    public string? ExternalDescription { get; set; }

    public IList<RevisionChecklistTemplateSection> Sections { get; set; } = [];
}
