/*
 * Link of a product approval to a GTIN, with the nested GTIN and the IsNew and Existing flags.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ProductApprovalGtinDto
{
    public int ProductApprovalId { get; set; }
    public int GtinId { get; set; }
    public GtinDto? Gtin { get; set; }
    public bool IsNew { get; set; }
    public bool Existing { get; set; }
}
