/*
 * Grants one employee access to one grid view template through the two foreign keys, with a UTC
 * creation time.
 */
using BririNia.Domain.Model;

namespace BririNia.Persistence.Model.Entities;

public class GridViewTemplateShare
{
    public int Id { get; set; }

    public int GridViewTemplateId { get; set; }
    public GridViewTemplate? GridViewTemplate { get; set; }

    public int EmployeeId { get; set; }
    public Employee? Employee { get; set; }

    public DateTime CreatedAt { get; set; } = TimeProvider.System.GetUtcNow().UtcDateTime;
}
