/*
 * Links one product approval to one product standard by ids; the standard navigation is nullable.
 */
namespace BririNia.Domain.Model;

public class ProductApprovalProductStandard
{
    public int ProductApprovalId { get; set; }
    public ProductApproval ProductApproval { get; set; }

    public int ProductStandardId { get; set; }
    public ProductStandard? ProductStandard { get; set; }
}
