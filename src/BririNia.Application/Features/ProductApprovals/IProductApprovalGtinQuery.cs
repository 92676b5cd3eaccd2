/*
 * Lists the GTIN links of one product approval.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalGtinQuery
{
    Task<List<ProductApprovalGtinDto>> GetGtinsAsync(int productApprovalId, CancellationToken cancellationToken);
}
