/*
 * Short approval view with name, status text, and issued and valid-to dates.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ProductApprovalForProjectDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Status { get; set; }
    public DateTime? IssuedDate { get; set; }
    public DateTime? ValidToDate { get; set; }
}
