/*
 * Copies fields between ProductGroup entities and their DTOs. The repository uses it for building
 * new entities, applying edits and returning results.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;

namespace BririNia.Persistence.Features.ProductGroups;

public static class ProductGroupMapper
{
    public static ProductGroupDto ToProductGroupDto(ProductGroup productGroup)
    {
        return new ProductGroupDto
        {
            Id = productGroup.Id,
            Name = productGroup.Name,
            ParentId = productGroup.ParentId,
            EnName = productGroup.EnName
        };
    }

    /// <summary>
    /// Id is not set; it stays at its default until the repository's save stores the entity.
    /// </summary>
    public static ProductGroup ToProductGroup(ProductGroupCreateUpdateDto productGroupDto)
    {
        return new ProductGroup()
        {
            Name = productGroupDto.Name,
            ParentId = productGroupDto.ParentId,
            EnName = productGroupDto.EnName
        };
    }

    /// <summary>
    /// Overwrites the fields on the given entity in place and saves nothing; the repository's
    /// SaveChangesAsync writes the change.
    /// </summary>
    public static void UpdateProductGroup(ProductGroupCreateUpdateDto source, ProductGroup target)
    {
        target.Name = source.Name;
        target.ParentId = source.ParentId;
        target.EnName = source.EnName;
    }
}
