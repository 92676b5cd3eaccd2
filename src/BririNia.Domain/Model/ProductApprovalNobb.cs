/*
 * Links one product approval to one Nobb entry through their two ids.
 */
namespace BririNia.Domain.Model;

public class ProductApprovalNobb
{
    public int ProductApprovalId { get; set; }
    public ProductApproval ProductApproval { get; set; }

    public int NobbId { get; set; }
    public Nobb Nobb { get; set; }
}
