/*
 * Maps a template key to a display name, optional SendGrid template and version ids, and a
 * subject, stamped with a UTC creation time.
 */
namespace BririNia.Persistence.Model.Entities;

public class EmailTemplateMapping
{
    public int Id { get; set; }
    public string Key { get; set; }
    public string DisplayName { get; set; }
    public string? SendgridTemplateId { get; set; }
    public string? SendgridVersionId { get; set; }
    public string? Subject { get; set; }
    public DateTime CreatedAt { get; set; } = TimeProvider.System.GetUtcNow().UtcDateTime;

    /// <summary>
    /// Holds the two key strings that code can compare against Key to find a specific mapping.
    /// </summary>
    public static class KeyTypes
    {
        public const string TechnicalApprovalReminder = "TechnicalApprovalReminder";
        public const string TechnicalApprovalExpired = "TechnicalApprovalExpired";
    }
}
