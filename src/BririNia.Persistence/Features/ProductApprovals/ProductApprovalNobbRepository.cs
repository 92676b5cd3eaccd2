/*
 * Exposes the Nobb operations of a product approval by forwarding each call unchanged to a shared
 * identifier repository core built for Nobb entities, links and DTOs.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ProductApprovalNobbRepository : IProductApprovalNobbRepository
{
    /// <summary>
    /// Typed by the Nobb entity, its link to the approval and the returned DTO. It is built once in
    /// the constructor from the given CertContext, so every call shares that context.
    /// </summary>
    private readonly ProductApprovalIdentifierRepositoryCore<Nobb, ProductApprovalNobb, ProductApprovalNobbDto> _core;

    public ProductApprovalNobbRepository(CertContext dbContext)
    {
        _core = ProductApprovalIdentifierRepositories.Nobbs(dbContext);
    }

    public Task<bool> ProductApprovalExistsAsync(int productApprovalId, CancellationToken cancellationToken)
    {
        return _core.ProductApprovalExistsAsync(productApprovalId, cancellationToken);
    }

    public Task<List<ProductApprovalNobbDto>> AddNobbsAsync(
        int productApprovalId,
        string[] nobbNumbers,
        CancellationToken cancellationToken)
    {
        return _core.AddAsync(productApprovalId, nobbNumbers, cancellationToken);
    }

    public Task<bool> RemoveNobbAsync(int productApprovalId, int nobbId, CancellationToken cancellationToken)
    {
        return _core.RemoveAsync(productApprovalId, nobbId, cancellationToken);
    }

    /// <summary>
    /// Removal results come straight from the core; this class adds no checks of its own.
    /// </summary>
    public Task<BulkDeleteResult> RemoveNobbsAsync(
        int productApprovalId,
        int[] nobbIds,
        CancellationToken cancellationToken)
    {
        return _core.RemoveMultipleAsync(productApprovalId, nobbIds, cancellationToken);
    }
}
