/*
 * Supplies repository cores for the three kinds of product-approval identifiers, each built from
 * the caller's CertContext and one shared static mapping. The three mappings have the same shape
 * and differ only in the entity, link and DTO types they bind and the names and lambdas they pass.
 * Those lambdas say how to read an identifier's number and build one from a number, how to reach a
 * link's id and identifier, and how to build a link row or a DTO.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.ProductApprovals;

internal static class ProductApprovalIdentifierRepositories {
    /// <summary>
    /// The lambda that builds a link sets only the Gtin navigation, not GtinId. The DTO lambda
    /// takes GtinId and the nested GtinDto's Id from the same entity. It sets IsNew and Existing as
    /// opposites, so exactly one of them is true.
    /// </summary>
    private static readonly ProductApprovalIdentifierMapping<Gtin, ProductApprovalGtin, ProductApprovalGtinDto>
        GtinMapping = new(
            "gtin",
            nameof(ProductApprovalGtin.GtinId),
            nameof(ProductApprovalGtin.Gtin),
            "IX_Gtins_Number",
            "Gtins.Number",
            gtin => gtin.Number,
            number => new Gtin { Number = number },
            link => link.GtinId,
            link => link.Gtin,
            (productApprovalId, gtin) => new ProductApprovalGtin {
                ProductApprovalId = productApprovalId,
                Gtin = gtin,
            },
            (productApprovalId, gtin, isNew) => new ProductApprovalGtinDto {
                ProductApprovalId = productApprovalId,
                GtinId = gtin.Id,
                Gtin = new GtinDto {
                    Id = gtin.Id,
                    Number = gtin.Number,
                },
                IsNew = isNew,
                Existing = !isNew,
            });

    /// <summary>
    /// Same shape as the GTIN mapping, bound to Nobb entities, their links and the Nobbs.Number
    /// index and column names.
    /// </summary>
    private static readonly ProductApprovalIdentifierMapping<Nobb, ProductApprovalNobb, ProductApprovalNobbDto>
        NobbMapping = new(
            "nobb",
            nameof(ProductApprovalNobb.NobbId),
            nameof(ProductApprovalNobb.Nobb),
            "IX_Nobbs_Number",
            "Nobbs.Number",
            nobb => nobb.Number,
            number => new Nobb { Number = number },
            link => link.NobbId,
            link => link.Nobb,
            (productApprovalId, nobb) => new ProductApprovalNobb {
                ProductApprovalId = productApprovalId,
                Nobb = nobb,
            },
            (productApprovalId, nobb, isNew) => new ProductApprovalNobbDto {
                ProductApprovalId = productApprovalId,
                NobbId = nobb.Id,
                Nobb = new NobbDto {
                    Id = nobb.Id,
                    Number = nobb.Number,
                },
                IsNew = isNew,
                Existing = !isNew,
            });

    /// <summary>
    /// Same shape again, bound to Nrf entities, their links and the Nrfs.Number index and column
    /// names.
    /// </summary>
    private static readonly ProductApprovalIdentifierMapping<Nrf, ProductApprovalNrf, ProductApprovalNrfDto>
        NrfMapping = new(
            "nrf",
            nameof(ProductApprovalNrf.NrfId),
            nameof(ProductApprovalNrf.Nrf),
            "IX_Nrfs_Number",
            "Nrfs.Number",
            nrf => nrf.Number,
            number => new Nrf { Number = number },
            link => link.NrfId,
            link => link.Nrf,
            (productApprovalId, nrf) => new ProductApprovalNrf {
                ProductApprovalId = productApprovalId,
                Nrf = nrf,
            },
            (productApprovalId, nrf, isNew) => new ProductApprovalNrfDto {
                ProductApprovalId = productApprovalId,
                NrfId = nrf.Id,
                Nrf = new NrfDto {
                    Id = nrf.Id,
                    Number = nrf.Number,
                },
                IsNew = isNew,
                Existing = !isNew,
            });

    /// <summary>
    /// Each call builds a new core over the given context, but every core of this kind reuses the
    /// one static GtinMapping instance.
    /// </summary>
    internal static ProductApprovalIdentifierRepositoryCore<Gtin, ProductApprovalGtin, ProductApprovalGtinDto> Gtins(
        CertContext dbContext) =>
        new(dbContext, GtinMapping);

    internal static ProductApprovalIdentifierRepositoryCore<Nobb, ProductApprovalNobb, ProductApprovalNobbDto> Nobbs(
        CertContext dbContext) =>
        new(dbContext, NobbMapping);

    internal static ProductApprovalIdentifierRepositoryCore<Nrf, ProductApprovalNrf, ProductApprovalNrfDto> Nrfs(
        CertContext dbContext) =>
        new(dbContext, NrfMapping);
}
