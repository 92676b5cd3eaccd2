/*
 * Product under one product approval, with an optional name, an EnName that defaults to empty, and
 * company ids alongside company summaries.
 */
using BririNia.Application.Features.Companies;

namespace BririNia.Application.Features.ProductApprovals;

public class ProductDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string EnName { get; set; } = string.Empty;
    public int ProductApprovalId { get; set; }
    public List<int> CompanyIds { get; set; } = [];
    public List<CompanySimpleDto> Companies { get; set; } = [];
}
