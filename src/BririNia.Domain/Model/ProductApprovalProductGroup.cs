/*
 * Links one product approval to one product group by ids; the group navigation is nullable.
 */
namespace BririNia.Domain.Model;

public class ProductApprovalProductGroup
{
    public int ProductApprovalId { get; set; }
    public ProductApproval ProductApproval { get; set; }

    public int ProductGroupId { get; set; }
    public ProductGroup? ProductGroup { get; set; }
}
