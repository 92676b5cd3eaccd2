/*
 * Pairs a product approval id with a product standard id.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ProductApprovalProductStandardDto
{
    public int ProductApprovalId { get; set; }
    public int ProductStandardId { get; set; }
}
