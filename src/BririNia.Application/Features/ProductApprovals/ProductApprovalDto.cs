using BririNia.Application.Common.Contracts;

namespace BririNia.Application.Features.ProductApprovals;

public class ProductApprovalDto : ApprovalDto
{
    public List<ProductGroupDto> ProductGroups { get; set; } = [];
    public List<ProductDto> Products { get; set; } = [];
    public List<ProductStandardDto> ProductStandards { get; set; } = [];
}
