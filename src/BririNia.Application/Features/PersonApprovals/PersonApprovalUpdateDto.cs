/*
 * The update input for a person approval. It also carries the certified person's fields, so one
 * request edits both: approval fields first, then the person's fields.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.PersonApprovals;

public class PersonApprovalUpdateDto
{
    public string Number { get; set; } = string.Empty;
    public bool Accredited { get; set; }
    /// <summary>
    /// Typed as ApprovalTypeId from BririNia.Domain.Utility, not as a plain int like the other ids.
    /// </summary>
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public int? IssuerId { get; set; }
    public int ApprovalStatusId { get; set; }
    public string? StatusChangedBy { get; set; }
    public DateTime? ApplicationDate { get; set; }
    public DateTime? IssuedDate { get; set; }
    public DateTime? ValidToDate { get; set; }
    public DateTime? RevisedDate { get; set; }
    public DateTime? CorrectedDate { get; set; }
    public DateTime? RevokedDate { get; set; }
    public DateTime? RevocedDate { get; set; }
    public string? Comment { get; set; }
    public int? EmployerId { get; set; }
    public int? ApprovalDisciplineId { get; set; }
    public int? StandardId { get; set; }
    /// <summary>
    /// A nullable list, so a null list and an empty list stay distinct.
    /// </summary>
    public List<int>? ScopeIds { get; set; }
    public bool MissingInvoiceInfo { get; set; }
    public DateTime? MissingInvoiceInfoDate { get; set; }

    /// <summary>
    /// An optional id for the certified person; the name fields below default to empty strings.
    /// </summary>
    public int? CertifiedPersonId { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    /// <summary>
    /// A string here, while CertifiedPersonDto holds BirthDate as DateTime?, so the value must be
    /// converted between the two shapes.
    /// </summary>
    public string? BirthDate { get; set; }
    public string? Address { get; set; }
    public string? ZipCode { get; set; }
    public string? City { get; set; }
    public bool? PublishCity { get; set; }
    public int? CountryId { get; set; }
    public string? Phone { get; set; }
    /// <summary>
    /// Phone, mobile and email each have a plain bool publish flag, while PublishCity is nullable.
    /// </summary>
    public bool PublishPhone { get; set; }
    public string? Mobile { get; set; }
    public bool PublishMobile { get; set; }
    public string? Fax { get; set; }
    public string? Email { get; set; }
    public string? PrivateEmail { get; set; }
    public bool PublishEmail { get; set; }
}
