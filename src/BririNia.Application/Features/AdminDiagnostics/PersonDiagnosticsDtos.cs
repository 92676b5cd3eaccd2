/*
 * Holds the results of person diagnostics: a summary of one person with counts of how the person
 * is used, a list of warnings, and three paged row sets. Each page type wraps its own row type in
 * the same fields: person id, page, page size, total count and total pages. Every list and
 * non-nullable string starts initialised, so a new object has no null collections.
 */
namespace BririNia.Application.Features.AdminDiagnostics;

public class PersonDiagnosticsResultDto
{
    public PersonDiagnosticsSummaryDto Summary { get; set; } = new();
    public List<ApprovalDiagnosticsWarningDto> Warnings { get; set; } = [];
}

public class PersonDiagnosticsSummaryDto
{
    public int PersonId { get; set; }
    /// <summary>
    /// Discriminator is a plain string here, so this type does not limit which values arrive.
    /// </summary>
    public string Discriminator { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? PrivateEmail { get; set; }
    /// <summary>
    /// EmployeeNumber, UserName and FormerEmployee are nullable, which lets one summary type
    /// describe a person with or without employee data.
    /// </summary>
    public int? EmployeeNumber { get; set; }
    public string? UserName { get; set; }
    public bool? FormerEmployee { get; set; }
    /// <summary>
    /// The usage and link counts are plain ints and are 0 until filled.
    /// </summary>
    public int PersonApprovalCount { get; set; }
    public int HolderContactUsageCount { get; set; }
    public int ApprovalOfficerUsageCount { get; set; }
    public int CompanyLinkCount { get; set; }
    public int HolderContactMismatchCount { get; set; }
    public int FormerEmployeeAssignmentCount { get; set; }
}

public class ApprovalDiagnosticsWarningDto
{
    /// <summary>
    /// Code and Severity are free strings, not enums, so a reader compares them as text.
    /// </summary>
    public string Code { get; set; } = string.Empty;
    public string Severity { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}

public class PersonApprovalUsagesPageDto
{
    public int PersonId { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    /// <summary>
    /// TotalPages is carried as its own value beside TotalCount and PageSize, not computed in this
    /// type.
    /// </summary>
    public int TotalPages { get; set; }
    public List<PersonApprovalUsageRowDto> Rows { get; set; } = [];
}

public class PersonApprovalUsageRowDto
{
    public string UsageType { get; set; } = string.Empty;
    public int ApprovalId { get; set; }
    public string Discriminator { get; set; } = string.Empty;
    public string ApprovalTypeCode { get; set; } = string.Empty;
    public string ApprovalNumber { get; set; } = string.Empty;
    public string ApprovalCode { get; set; } = string.Empty;
    public string ApprovalName { get; set; } = string.Empty;
    public int ApprovalStatusId { get; set; }
    /// <summary>
    /// The status name is nullable while ApprovalStatusId is not, so a row can have a status id
    /// without a name.
    /// </summary>
    public string? ApprovalStatusName { get; set; }
    public DateTime? ValidToDate { get; set; }
}

public class PersonHolderContactUsagesPageDto
{
    public int PersonId { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    public int TotalPages { get; set; }
    public List<PersonHolderContactUsageRowDto> Rows { get; set; } = [];
}

public class PersonHolderContactUsageRowDto
{
    public int ProductApprovalId { get; set; }
    public string ApprovalTypeCode { get; set; } = string.Empty;
    public string ApprovalNumber { get; set; } = string.Empty;
    public string ApprovalCode { get; set; } = string.Empty;
    public string ApprovalName { get; set; } = string.Empty;
    /// <summary>
    /// HolderCompanyId and HolderCompanyName are nullable, so a row can have no holder company.
    /// </summary>
    public int? HolderCompanyId { get; set; }
    public string? HolderCompanyName { get; set; }
    /// <summary>
    /// HolderContactMismatch is a flag on each row, apart from the summary's
    /// HolderContactMismatchCount.
    /// </summary>
    public bool HolderContactMismatch { get; set; }
    public int ApprovalStatusId { get; set; }
    public string? ApprovalStatusName { get; set; }
    public DateTime? ValidToDate { get; set; }
}

public class PersonCompanyLinksPageDto
{
    public int PersonId { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    public int TotalPages { get; set; }
    public List<PersonCompanyLinkRowDto> Rows { get; set; } = [];
}

public class PersonCompanyLinkRowDto
{
    /// <summary>
    /// CompanyPersonId is the id of the link itself, distinct from CompanyId.
    /// </summary>
    public int CompanyPersonId { get; set; }
    public int CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string? CompanyOrgNumber { get; set; }
    public string? CompanyCustomerNumber { get; set; }
    /// <summary>
    /// LinkEmail belongs to the link and is held apart from the person's Email in the summary.
    /// </summary>
    public string? LinkEmail { get; set; }
}
