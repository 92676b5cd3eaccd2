/*
 * One audit log entry: who changed which row of which table, when, and by what action. Old and new
 * values come both as raw strings and as display dictionaries; the approval fields are nullable,
 * for entries with no linked approval.
 */
namespace BririNia.Application.Features.AuditEvents;

public class AuditEventDto
{
    public int Id { get; set; }
    public DateTime CreatedDate { get; set; }
    public string ChangedBy { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    public string TableName { get; set; } = string.Empty;
    public string? PrimaryKey { get; set; }
    public string? OldValues { get; set; }
    public string? NewValues { get; set; }
    public Dictionary<string, string>? OldValuesDisplay { get; set; }
    public Dictionary<string, string>? NewValuesDisplay { get; set; }
    public int? ApprovalId { get; set; }
    public string? ApprovalKind { get; set; }
    public string? ApprovalNumber { get; set; }
    public string? ApprovalDisplayNumber { get; set; }
}
