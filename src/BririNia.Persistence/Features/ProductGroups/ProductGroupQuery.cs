/*
 * Builds a two-level product group tree. All groups are loaded in one no-tracking query, then
 * roots and their direct children are picked out in memory. Groups deeper than the second level
 * are left out.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.ProductGroups;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductGroups;

public sealed class ProductGroupQuery(CertContext dbContext) : IProductGroupQuery
{
    public async Task<List<ProductGroupDto>> GetProductGroupsAsync(CancellationToken cancellationToken)
    {
        var productGroups = await dbContext.ProductGroups.AsNoTracking().ToListAsync(cancellationToken);
        // Roots are groups with a null ParentId, and the full list is scanned once per root to
        // find its children. For example, A (root), B (parent A) and C (parent B) give A with
        // child B, whose Children list is empty, and C does not appear.
        return productGroups.Where(group => group.ParentId == null).Select(group => new ProductGroupDto
        {
            Id = group.Id,
            Name = group.Name,
            ParentId = group.ParentId,
            EnName = group.EnName,
            Children = productGroups.Where(child => child.ParentId == group.Id).Select(child => new ProductGroupDto()
            {
                Id = child.Id,
                Name = child.Name,
                ParentId = child.ParentId,
                EnName = child.EnName,
                Children = []
            }).ToList()
        }).ToList();
    }
}
