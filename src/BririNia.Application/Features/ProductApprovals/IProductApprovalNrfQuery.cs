/*
 * Lists the Nrf links of one product approval.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalNrfQuery
{
    Task<List<ProductApprovalNrfDto>> GetNrfsAsync(int productApprovalId, CancellationToken cancellationToken);
}
