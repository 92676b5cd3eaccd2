/*
 * One company row for list views, with a flat address string, the country as id, code and name,
 * and counts of approvals, valid approvals, products and contacts.
 */
namespace BririNia.Application.Features.Companies;

public class CompanyListDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? OrgNumber { get; set; }
    public string Address { get; set; } = string.Empty;
    public int CountryId { get; set; }
    public string CountryCode { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public int ApprovalCount { get; set; }
    public int ValidApprovalCount { get; set; }
    public int ProductCount { get; set; }
    public int ContactCount { get; set; }
    public bool IsActive { get; set; }
}
