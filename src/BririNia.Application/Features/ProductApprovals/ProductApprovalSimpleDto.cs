/*
 * Id, name and optional status of a product approval.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ProductApprovalSimpleDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Status { get; set; }
}
