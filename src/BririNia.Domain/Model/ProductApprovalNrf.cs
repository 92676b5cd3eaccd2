/*
 * Links one product approval to one Nrf entry through their two ids.
 */
namespace BririNia.Domain.Model;

public class ProductApprovalNrf
{
    public int ProductApprovalId { get; set; }
    public ProductApproval ProductApproval { get; set; }

    public int NrfId { get; set; }
    public Nrf Nrf { get; set; }
}
