/*
 * A flat row for person approval lists. Related names are already strings, and all dates are
 * nullable.
 */
namespace BririNia.Application.Features.PersonApprovals;

public class PersonApprovalListDto
{
    public int Id { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int CertifiedPersonId { get; set; }
    public string? Employer { get; set; }
    public string? Country { get; set; }
    public string? Discipline { get; set; }
    public string? Scope { get; set; }
    public string? Standard { get; set; }
    /// <summary>
    /// The row keeps both the raw status id and its display text.
    /// </summary>
    public int ApprovalStatusId { get; set; }
    public string? Status { get; set; }
    public DateTime? IssuedDate { get; set; }
    public DateTime? RevisedDate { get; set; }
    public DateTime? ValidToDate { get; set; }
    public DateTime? RevocedDate { get; set; }
    /// <summary>
    /// MissingInvoiceInfo is a plain flag; the date that goes with it is a separate, nullable
    /// property.
    /// </summary>
    public bool MissingInvoiceInfo { get; set; }
    public DateTime? MissingInvoiceInfoDate { get; set; }
}
