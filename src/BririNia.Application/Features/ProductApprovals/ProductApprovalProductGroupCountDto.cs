/*
 * A product group's approval total with a breakdown per approval type; the breakdown starts empty.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ProductApprovalProductGroupCountDto
{
    public int ProductGroupId { get; set; }
    public int TotalProductApprovals { get; set; }
    public List<ApprovalTypeCountDto> ApprovalTypeCounts { get; set; } = [];
}
