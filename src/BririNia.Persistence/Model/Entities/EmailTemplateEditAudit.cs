/*
 * Keeps the subject and HTML content a template had before an employee edited it, keyed by
 * template key, with the editor and a UTC edit time.
 */
using BririNia.Domain.Model;

namespace BririNia.Persistence.Model.Entities;

public class EmailTemplateEditAudit
{
    public int Id { get; set; }
    public string Key { get; set; }

    public EmailTemplateMapping? EmailTemplateMapping { get; set; }

    public int EditedByEmployeeId { get; set; }
    public Employee? EditedByEmployee { get; set; }
    public DateTime EditedAt { get; set; } = TimeProvider.System.GetUtcNow().UtcDateTime;
    public string? PreviousSubject { get; set; }
    public string? PreviousHtmlContent { get; set; }
}
