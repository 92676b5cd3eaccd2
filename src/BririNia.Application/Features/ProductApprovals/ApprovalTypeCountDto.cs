/*
 * A count paired with an approval type and that type's description.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ApprovalTypeCountDto
{
    public string? ApprovalType { get; set; }
    public string? ApprovalTypeDescription { get; set; }
    public int Count { get; set; }
}
