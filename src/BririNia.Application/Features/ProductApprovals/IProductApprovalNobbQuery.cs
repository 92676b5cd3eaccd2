/*
 * Lists the Nobb links of a product approval and checks whether a Nobb id is in use for it.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalNobbQuery
{
    Task<List<ProductApprovalNobbDto>> GetNobbsAsync(int productApprovalId, CancellationToken cancellationToken);
    Task<bool> IsNobbNumberUsedAsync(int productApprovalId, int nobbId, CancellationToken cancellationToken);
}
