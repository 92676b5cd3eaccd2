/*
 * Reads which product approvals are linked to a product group and reports them either as
 * per-approval-type counts or as a detailed list. Both methods first look up the group; when it
 * has no parent, its direct children are included as well. They then filter the approval-group
 * link rows by that set of ids. Every query is read-only and untracked, and the class shares no
 * state between calls beyond the injected context.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.ProductGroups;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductGroups;

public sealed class ProductGroupApprovalUsageQuery : IProductGroupApprovalUsageQuery
{
    private readonly CertContext _dbContext;

    public ProductGroupApprovalUsageQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// Returns null when no group has the id; otherwise returns the total number of links and a
    /// per-type breakdown sorted by type name.
    /// </summary>
    public async Task<ProductApprovalProductGroupCountDto?> GetProductApprovalProductGroupsAsync(
        int productGroupId,
        CancellationToken cancellationToken)
    {
        var productGroup = await _dbContext.ProductGroups
            .AsNoTracking()
            .FirstOrDefaultAsync(pg => pg.Id == productGroupId, cancellationToken);

        if (productGroup == null)
        {
            return null;
        }

        var productGroupIds = new List<int> { productGroup.Id };

        // Only a top-level group pulls in its children, and only one level deep: grandchildren are
        // left out, and a child group covers only itself.
        if (productGroup.ParentId == null)
        {
            productGroupIds.AddRange(await _dbContext.ProductGroups
                .AsNoTracking()
                .Where(pg => pg.ParentId == productGroupId)
                .Select(pg => pg.Id)
                .ToListAsync(cancellationToken));
        }

        // Only the type name and description of each link are fetched, and Contains over the id
        // list becomes an IN filter.
        var rows = await _dbContext.ProductApprovalProductGroups
            .AsNoTracking()
            .Where(papg => productGroupIds.Contains(papg.ProductGroupId))
            .Select(papg => new
            {
                papg.ProductApproval.ApprovalType.Name,
                papg.ProductApproval.ApprovalType.Description
            })
            .ToListAsync(cancellationToken);

        // Grouping runs in memory by type name, with the description taken from the group's first
        // row. Example: top group 5 has children 7 and 8, and its links are 5→X, 7→X and 8→Y; the
        // result is X=2, Y=1 and a total of 3.
        var approvalTypeCounts = rows
            .GroupBy(approvalType => approvalType.Name)
            .Select(g => new ApprovalTypeCountDto
            {
                ApprovalType = g.Key,
                ApprovalTypeDescription = g.First().Description,
                Count = g.Count()
            })
            .OrderBy(x => x.ApprovalType)
            .ToList();

        return new ProductApprovalProductGroupCountDto
        {
            ProductGroupId = productGroup.Id,
            TotalProductApprovals = rows.Count,
            ApprovalTypeCounts = approvalTypeCounts
        };
    }

    /// <summary>
    /// Lists every link for the group's id set with its approval details, using one query for the
    /// ids and one for the rows.
    /// </summary>
    public async Task<List<ProductGroupApprovalUsageDto>> GetProductGroupApprovalUsagesAsync(
        int productGroupId,
        CancellationToken cancellationToken)
    {
        var productGroup = await _dbContext.ProductGroups
            .AsNoTracking()
            .Where(pg => pg.Id == productGroupId)
            .Select(pg => new { pg.Id, pg.ParentId })
            .FirstOrDefaultAsync(cancellationToken);

        if (productGroup == null)
        {
            return null;
        }

        // The flag is computed locally and sent to the query as a parameter, so a single OR filter
        // covers both the top-level case and the child case.
        var includeChildGroups = productGroup.ParentId == null;
        var productGroupIds = await _dbContext.ProductGroups
            .AsNoTracking()
            .Where(pg => pg.Id == productGroupId || (includeChildGroups && pg.ParentId == productGroupId))
            .Select(pg => pg.Id)
            .ToListAsync(cancellationToken);

        return await _dbContext.ProductApprovalProductGroups
            .AsNoTracking()
            .Where(papg => productGroupIds.Contains(papg.ProductGroupId))
            .Select(papg => new ProductGroupApprovalUsageDto
            {
                ProductGroupId = papg.ProductGroupId,
                ProductGroupName = papg.ProductGroup.Name,
                ProductApprovalId = papg.ProductApprovalId,
                ApprovalTypeId = papg.ProductApproval.ApprovalTypeId,
                ApprovalTypeCode = papg.ProductApproval.ApprovalType.Code,
                ApprovalNumber = papg.ProductApproval.Number,
                ApprovalCode = (papg.ProductApproval.ApprovalType.Code + " " + papg.ProductApproval.Number).Trim(),
                ApprovalName = papg.ProductApproval.Name,
                ApprovalStatusId = papg.ProductApproval.ApprovalStatusId,
                ApprovalStatusName = papg.ProductApproval.ApprovalStatus.Name,
                ValidToDate = papg.ProductApproval.ValidToDate
            })
            .OrderBy(usage => usage.ProductGroupName)
            .ThenBy(usage => usage.ApprovalTypeCode)
            .ThenBy(usage => usage.ApprovalNumber)
            .ToListAsync(cancellationToken);
    }
}
