/*
 * One row of the paged company list; unlike CompanyListDto, its counts are nullable and the
 * country is a single optional string.
 */
namespace BririNia.Application.Features.Companies;

public class CompanyListPageDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? OrgNumber { get; set; }
    public string? Country { get; set; }
    public int? ApprovalCount { get; set; }
    public int? ValidApprovalCount { get; set; }
    public int? ProductCount { get; set; }
    public int? ContactCount { get; set; }
    public bool IsActive { get; set; }
}
