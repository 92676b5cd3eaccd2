/*
 * Maps a ProductStandard domain entity to the ProductStandardDto that the repository returns,
 * copying only its Id and Name.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;

namespace BririNia.Persistence.Features.ProductApprovals;

internal static class ProductStandardProjection
{
    internal static ProductStandardDto ToDto(ProductStandard productStandard)
    {
        return new ProductStandardDto
        {
            Id = productStandard.Id,
            Name = productStandard.Name
        };
    }
}
