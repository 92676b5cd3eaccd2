/*
 * Loads, creates, updates and deletes product groups and checks their links to approvals and child
 * groups; update and delete take an entity such as GetAsync returns.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;

namespace BririNia.Application.Features.ProductGroups;

public interface IProductGroupRepository
{
    Task<ProductGroup?> GetAsync(int productGroupId, CancellationToken cancellationToken);
    /// <summary>
    /// Maps group ids to parent ids, with null where a group has no parent id, so a caller can walk
    /// the hierarchy in memory.
    /// </summary>
    Task<IReadOnlyDictionary<int, int?>> GetParentIdsByIdAsync(CancellationToken cancellationToken);
    Task<bool> IsLinkedToProductApprovalAsync(int productGroupId, CancellationToken cancellationToken);
    Task<bool> HasChildrenAsync(int productGroupId, CancellationToken cancellationToken);
    Task<ProductGroupDto> CreateAsync(ProductGroupCreateUpdateDto productGroup, CancellationToken cancellationToken);
    Task<ProductGroupDto?> UpdateAsync(ProductGroup productGroup, ProductGroupCreateUpdateDto update, CancellationToken cancellationToken);
    Task DeleteAsync(ProductGroup productGroup, CancellationToken cancellationToken);
}
