/*
 * Person record with phone, mobile and email publish flags and a preferred phone. It also lists
 * the approvals where the person is officer and the product approvals where they are contact; both
 * lists start empty.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.ProductApprovals;

namespace BririNia.Application.Features.Persons;

public class PersonDto
{
    public int Id { get; set; }
    public int? CompanyId { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public bool PublishPhone { get; set; }
    public string? Mobile { get; set; }
    public bool PublishMobile { get; set; }
    /// <summary>
    /// Fax and PrefPhone default to empty strings, unlike the other contact fields, which are
    /// nullable.
    /// </summary>
    public string Fax { get; set; } = string.Empty;
    public string? Email { get; set; }
    public bool PublishEmail { get; set; }
    public string? Comment { get; set; }
    public string? Discriminator { get; set; }
    public string? Name { get; set; }
    public string PrefPhone { get; set; } = string.Empty;
    public bool LogonAccess { get; set; }
    public List<ApprovalDto> ApprovalOfficerForApprovals { get; set; } = [];
    public List<ProductApprovalDto> ContactForProductApprovals { get; set; } = [];
}
