/*
 * A product with names in two languages, belonging to one product approval.
 */
namespace BririNia.Domain.Model;

public class Product
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? EnName { get; set; }

    public int ProductApprovalId { get; set; }
    public ProductApproval? ProductApproval { get; set; }
}
