/*
 * Link of a product approval to an Nrf, with the nested Nrf and the IsNew and Existing flags.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ProductApprovalNrfDto
{
    public int ProductApprovalId { get; set; }
    public int NrfId { get; set; }
    public NrfDto? Nrf { get; set; }
    public bool IsNew { get; set; }
    public bool Existing { get; set; }
}
