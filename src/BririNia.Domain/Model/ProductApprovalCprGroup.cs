/*
 * Links one product approval to one CprGroup by their two ids.
 */
namespace BririNia.Domain.Model;

public class ProductApprovalCprGroup
{
    public int ProductApprovalId { get; set; }
    public ProductApproval ProductApproval { get; set; }

    public int CprGroupId { get; set; }
    public CprGroup? CprGroup { get; set; }
}
