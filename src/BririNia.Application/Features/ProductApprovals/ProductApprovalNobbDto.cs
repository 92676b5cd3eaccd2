/*
 * Link of a product approval to a Nobb, with the nested Nobb and the IsNew and Existing flags.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ProductApprovalNobbDto
{
    public int ProductApprovalId { get; set; }
    public int NobbId { get; set; }
    public NobbDto? Nobb { get; set; }
    public bool IsNew { get; set; }
    public bool Existing { get; set; }
}
