/*
 * Lists approval-to-standard id pairs for one product standard id.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalsByStandardQuery
{
    Task<List<ProductApprovalProductStandardDto>> GetProductApprovalsByStandardAsync(int productStandardId, CancellationToken cancellationToken);
}
