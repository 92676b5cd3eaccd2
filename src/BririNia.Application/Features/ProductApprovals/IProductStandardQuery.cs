/*
 * Reads all product standards, or one by id with a nullable result.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IProductStandardQuery
{
    Task<List<ProductStandardDto>> GetProductStandardsAsync(CancellationToken cancellationToken);
    Task<ProductStandardDto?> GetProductStandardAsync(int id, CancellationToken cancellationToken);
}
