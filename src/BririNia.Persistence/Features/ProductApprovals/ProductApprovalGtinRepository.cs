/*
 * Exposes GTIN links on product approvals by forwarding every call to a generic identifier-link
 * core. A static mapping tells the core how GTINs are labelled, keyed, created, attached and
 * turned into DTOs. Each repository builds one core around its injected context, so all of its
 * calls share that context.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ProductApprovalGtinRepository : IProductApprovalGtinRepository
{
    /// <summary>
    /// Built once and shared by all instances. The nameof arguments keep the key and navigation
    /// names in step with the link class. The link factory attaches the Gtin object rather than its
    /// id, so a newly created Gtin can be saved together with the link. In the DTO projection,
    /// IsNew and Existing are always opposites.
    /// </summary>
    private static readonly ProductApprovalIdentifierMapping<Gtin, ProductApprovalGtin, ProductApprovalGtinDto> Mapping =
        new(
            "gtin",
            nameof(ProductApprovalGtin.GtinId),
            nameof(ProductApprovalGtin.Gtin),
            "IX_Gtins_Number",
            "Gtins.Number",
            gtin => gtin.Number,
            number => new Gtin { Number = number },
            link => link.GtinId,
            link => link.Gtin,
            (productApprovalId, gtin) => new ProductApprovalGtin
            {
                ProductApprovalId = productApprovalId,
                Gtin = gtin
            },
            (productApprovalId, gtin, isNew) => new ProductApprovalGtinDto
            {
                ProductApprovalId = productApprovalId,
                GtinId = gtin.Id,
                Gtin = new GtinDto
                {
                    Id = gtin.Id,
                    Number = gtin.Number
                },
                IsNew = isNew,
                Existing = !isNew
            });

    /// <summary>
    /// The core holds the context together with the mapping, so every operation below goes through
    /// the same context.
    /// </summary>
    private readonly ProductApprovalIdentifierRepositoryCore<Gtin, ProductApprovalGtin, ProductApprovalGtinDto> _core;

    public ProductApprovalGtinRepository(CertContext dbContext)
    {
        _core = new ProductApprovalIdentifierRepositoryCore<Gtin, ProductApprovalGtin, ProductApprovalGtinDto>(
            dbContext,
            Mapping);
    }

    public Task<bool> ProductApprovalExistsAsync(int productApprovalId, CancellationToken cancellationToken)
    {
        return _core.ProductApprovalExistsAsync(productApprovalId, cancellationToken);
    }

    /// <summary>
    /// The numbers are passed to the core unchanged. Each returned DTO reports through IsNew
    /// whether its GTIN was created or already existed.
    /// </summary>
    public Task<List<ProductApprovalGtinDto>> AddGtinsAsync(
        int productApprovalId,
        string[] gtinNumbers,
        CancellationToken cancellationToken)
    {
        return _core.AddAsync(productApprovalId, gtinNumbers, cancellationToken);
    }

    public Task<bool> RemoveGtinAsync(int productApprovalId, int gtinId, CancellationToken cancellationToken)
    {
        return _core.RemoveAsync(productApprovalId, gtinId, cancellationToken);
    }

    /// <summary>
    /// Unlike the single removal, which returns only a bool, this returns a BulkDeleteResult from
    /// the core.
    /// </summary>
    public Task<BulkDeleteResult> RemoveGtinsAsync(
        int productApprovalId,
        int[] gtinIds,
        CancellationToken cancellationToken)
    {
        return _core.RemoveMultipleAsync(productApprovalId, gtinIds, cancellationToken);
    }
}
