/*
 * A saved grid view template as returned to a caller, with owner details and the emails it is
 * shared with.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.GridViewTemplates;

public class GridViewTemplateDto
{
    public int Id { get; set; }
    public string StorageKey { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// The payload is an optional raw JSON string that this shape does not interpret.
    /// </summary>
    public string? PayloadJson { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public GridViewTemplateVisibility Visibility { get; set; }
    public bool IsOwnedByCurrentUser { get; set; }
    public string? OwnerName { get; set; }
    public string? OwnerEmail { get; set; }
    /// <summary>
    /// Defaults to an empty list rather than null.
    /// </summary>
    public List<string> SharedWithEmployeeEmails { get; set; } = [];
}
