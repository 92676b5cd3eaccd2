/*
 * Manages the Nobb links of a product approval: an existence check, adding numbers, and removing
 * one link or many, with bulk removal returning a BulkDeleteResult.
 */
using BririNia.Application.Common.Contracts;

namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalNobbRepository
{
    Task<bool> ProductApprovalExistsAsync(int productApprovalId, CancellationToken cancellationToken);
    /// <summary>
    /// Numbers arrive as strings, while removal works on Nobb ids.
    /// </summary>
    Task<List<ProductApprovalNobbDto>> AddNobbsAsync(int productApprovalId, string[] nobbNumbers, CancellationToken cancellationToken);
    Task<bool> RemoveNobbAsync(int productApprovalId, int nobbId, CancellationToken cancellationToken);
    Task<BulkDeleteResult> RemoveNobbsAsync(int productApprovalId, int[] nobbIds, CancellationToken cancellationToken);
}
