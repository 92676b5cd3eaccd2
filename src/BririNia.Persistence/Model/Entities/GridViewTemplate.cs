/*
 * A saved grid view owned by an employee. It is stored as a JSON payload under a grid page key,
 * with a visibility setting and a list of employees it is shared with.
 */
using BririNia.Domain.Model;

namespace BririNia.Persistence.Model.Entities;

public class GridViewTemplate
{
    public int Id { get; set; }

    public int OwnerEmployeeId { get; set; }
    public Employee? OwnerEmployee { get; set; }

    /// <summary>
    /// Main key of the grid page the template belongs to (eg "reports/product-approval-list").
    /// </summary>
    public string StorageKey { get; set; }

    public string Name { get; set; }

    public string? PayloadJson { get; set; }

    public GridViewTemplateVisibility Visibility { get; set; }

    public DateTime CreatedAt { get; set; } = TimeProvider.System.GetUtcNow().UtcDateTime;
    /// <summary>
    /// CreatedAt and UpdatedAt each read the clock separately at construction, so the two initial
    /// values can differ slightly.
    /// </summary>
    public DateTime UpdatedAt { get; set; } = TimeProvider.System.GetUtcNow().UtcDateTime;

    /// <summary>
    /// Starts as an empty list, so shares can be added to a new template without a null check.
    /// </summary>
    public IList<GridViewTemplateShare> Shares { get; set; } = new List<GridViewTemplateShare>();
}
