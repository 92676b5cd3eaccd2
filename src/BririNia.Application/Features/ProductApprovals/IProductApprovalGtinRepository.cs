/*
 * Manages the GTIN links of a product approval: an existence check, adding numbers, and removing
 * one link or many, with bulk removal returning a BulkDeleteResult.
 */
using BririNia.Application.Common.Contracts;

namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalGtinRepository
{
    Task<bool> ProductApprovalExistsAsync(int productApprovalId, CancellationToken cancellationToken);
    /// <summary>
    /// Numbers arrive as strings, while removal works on GTIN ids.
    /// </summary>
    Task<List<ProductApprovalGtinDto>> AddGtinsAsync(int productApprovalId, string[] gtinNumbers, CancellationToken cancellationToken);
    Task<bool> RemoveGtinAsync(int productApprovalId, int gtinId, CancellationToken cancellationToken);
    Task<BulkDeleteResult> RemoveGtinsAsync(int productApprovalId, int[] gtinIds, CancellationToken cancellationToken);
}
