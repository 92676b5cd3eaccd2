/*
 * Links one product approval to one GTIN number by their two ids.
 */
namespace BririNia.Domain.Model;

public class ProductApprovalGtin
{
    public int ProductApprovalId { get; set; }
    public ProductApproval ProductApproval { get; set; }

    public int GtinId { get; set; }
    public Gtin Gtin { get; set; }
}
