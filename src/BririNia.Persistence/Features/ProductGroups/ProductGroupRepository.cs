/*
 * Reads and writes product groups through CertContext. GetAsync returns a tracked entity that
 * UpdateAsync and DeleteAsync expect. The check methods report children and links to product
 * approvals.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.ProductGroups;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductGroups;

public sealed class ProductGroupRepository(CertContext dbContext) : IProductGroupRepository
{
    /// <summary>
    /// The returned entity is tracked by this context, so UpdateAsync and DeleteAsync can save it.
    /// </summary>
    public async Task<ProductGroup?> GetAsync(int productGroupId, CancellationToken cancellationToken)
    {
        return await dbContext.ProductGroups.FindAsync([productGroupId], cancellationToken);
    }

    /// <summary>
    /// Maps every group id to its parent id, with null for roots, so a caller can walk up parent
    /// chains in memory without more queries.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, int?>> GetParentIdsByIdAsync(CancellationToken cancellationToken)
    {
        return await dbContext.ProductGroups
            .AsNoTracking()
            .Select(group => new { group.Id, group.ParentId })
            .ToDictionaryAsync(group => group.Id, group => group.ParentId, cancellationToken);
    }

    /// <summary>
    /// Only the approval link table is searched; the group itself is not loaded.
    /// </summary>
    public Task<bool> IsLinkedToProductApprovalAsync(int productGroupId, CancellationToken cancellationToken)
    {
        return dbContext.ProductApprovalProductGroups
            .AnyAsync(link => link.ProductGroupId == productGroupId, cancellationToken);
    }

    public Task<bool> HasChildrenAsync(int productGroupId, CancellationToken cancellationToken)
    {
        return dbContext.ProductGroups
            .AsNoTracking()
            .AnyAsync(group => group.ParentId == productGroupId, cancellationToken);
    }

    public async Task<ProductGroupDto> CreateAsync(ProductGroupCreateUpdateDto productGroup, CancellationToken cancellationToken)
    {
        var productGroupEntity = ProductGroupMapper.ToProductGroup(productGroup);

        dbContext.ProductGroups.Add(productGroupEntity);
        // After the save, the entity holds its stored Id, which is copied into the returned DTO.
        await dbContext.SaveChangesAsync(cancellationToken);

        return ProductGroupMapper.ToProductGroupDto(productGroupEntity);
    }

    /// <summary>
    /// The entity must be tracked by this same context, as from GetAsync, or the save finds no
    /// changes to write. The result is never null here.
    /// </summary>
    public async Task<ProductGroupDto?> UpdateAsync(ProductGroup productGroup, ProductGroupCreateUpdateDto update, CancellationToken cancellationToken)
    {
        ProductGroupMapper.UpdateProductGroup(update, productGroup);

        await dbContext.SaveChangesAsync(cancellationToken);

        return ProductGroupMapper.ToProductGroupDto(productGroup);
    }

    public async Task DeleteAsync(ProductGroup productGroup, CancellationToken cancellationToken)
    {
        // The entity is removed as given; its children and approval links are checked by the
        // separate methods, not here.
        dbContext.ProductGroups.Remove(productGroup);
        await dbContext.SaveChangesAsync(cancellationToken);
    }
}
