/*
 * Exposes the Nrf operations of a product approval by passing each call as it is to a shared
 * identifier repository core built for Nrf entities, links and DTOs.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ProductApprovalNrfRepository : IProductApprovalNrfRepository
{
    /// <summary>
    /// Typed by the Nrf entity, its approval link and the DTO. It is created in the constructor
    /// from the CertContext passed in, which every call then uses.
    /// </summary>
    private readonly ProductApprovalIdentifierRepositoryCore<Nrf, ProductApprovalNrf, ProductApprovalNrfDto> _core;

    public ProductApprovalNrfRepository(CertContext dbContext)
    {
        _core = ProductApprovalIdentifierRepositories.Nrfs(dbContext);
    }

    public Task<bool> ProductApprovalExistsAsync(int productApprovalId, CancellationToken cancellationToken)
    {
        return _core.ProductApprovalExistsAsync(productApprovalId, cancellationToken);
    }

    /// <summary>
    /// Takes raw Nrf numbers as strings and returns the DTOs the core produces; no validation
    /// happens here.
    /// </summary>
    public Task<List<ProductApprovalNrfDto>> AddNrfsAsync(
        int productApprovalId,
        string[] nrfNumbers,
        CancellationToken cancellationToken)
    {
        return _core.AddAsync(productApprovalId, nrfNumbers, cancellationToken);
    }

    public Task<bool> RemoveNrfAsync(int productApprovalId, int nrfId, CancellationToken cancellationToken)
    {
        return _core.RemoveAsync(productApprovalId, nrfId, cancellationToken);
    }

    public Task<BulkDeleteResult> RemoveNrfsAsync(
        int productApprovalId,
        int[] nrfIds,
        CancellationToken cancellationToken)
    {
        return _core.RemoveMultipleAsync(productApprovalId, nrfIds, cancellationToken);
    }
}
