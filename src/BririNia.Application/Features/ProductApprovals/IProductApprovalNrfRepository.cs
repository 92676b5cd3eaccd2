/*
 * Manages the Nrf links of a product approval: an existence check, adding numbers, and removing
 * one link or many, with bulk removal returning a BulkDeleteResult.
 */
using BririNia.Application.Common.Contracts;

namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalNrfRepository
{
    Task<bool> ProductApprovalExistsAsync(int productApprovalId, CancellationToken cancellationToken);
    /// <summary>
    /// Numbers arrive as strings, while removal works on Nrf ids.
    /// </summary>
    Task<List<ProductApprovalNrfDto>> AddNrfsAsync(int productApprovalId, string[] nrfNumbers, CancellationToken cancellationToken);
    Task<bool> RemoveNrfAsync(int productApprovalId, int nrfId, CancellationToken cancellationToken);
    Task<BulkDeleteResult> RemoveNrfsAsync(int productApprovalId, int[] nrfIds, CancellationToken cancellationToken);
}
