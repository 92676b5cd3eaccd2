/*
 * Loads one product approval by id; the result is nullable.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalDetailsQuery
{
    Task<ProductApprovalDto?> GetProductApprovalAsync(int id, CancellationToken cancellationToken);
}
