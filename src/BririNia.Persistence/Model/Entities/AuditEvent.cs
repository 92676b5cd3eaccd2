/*
 * One change record: the table, an optional primary key, who made the change, the action, and old
 * and new values as nullable strings, stamped in UTC.
 */
namespace BririNia.Persistence.Model.Entities;

public class AuditEvent
{
    public int Id { get; set; }
    public string TableName { get; set; }
    public string? PrimaryKey { get; set; }
    public string ChangedBy { get; set; }
    public string Action { get; set; }
    public string? OldValues { get; set; }
    public string? NewValues { get; set; }
    public DateTime CreatedDate { get; set; } = TimeProvider.System.GetUtcNow().UtcDateTime;
}
