/*
 * A person approval in detail, extending ApprovalDto with the certified person, employer,
 * standard, level, discipline, invoice flags and scope links.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.Companies;

namespace BririNia.Application.Features.PersonApprovals;

public class PersonApprovalDto : ApprovalDto
{
    /// <summary>
    /// Each id is paired with an optional nested object, which may be null while the id holds a
    /// value.
    /// </summary>
    public int CertifiedPersonId { get; set; }
    public CertifiedPersonDto? CertifiedPerson { get; set; }
    public int? EmployerId { get; set; }
    public CompanyDto? Employer { get; set; }
    public int? StandardId { get; set; }
    public StandardDto? Standard { get; set; }
    public int? LevelId { get; set; }
    public LevelDto? Level { get; set; }
    public int ApprovalDisciplineId { get; set; }
    public bool MissingInvoiceInfo { get; set; }
    public DateTime? MissingInvoiceInfoDate { get; set; }
    public List<PersonApprovalScopeDto> PersonApprovalScopes { get; set; } = [];
}
