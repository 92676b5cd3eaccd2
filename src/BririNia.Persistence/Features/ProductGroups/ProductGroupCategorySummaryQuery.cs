/*
 * Builds, for each requested product group, counts of linked product approval rows per approval
 * type name, and a top-level group (one with no parent) also absorbs the counts of its direct
 * children. It runs up to three database queries: one for the requested groups, one for the
 * children of any top-level groups among them, and one for grouped counts across all these ids.
 * The per-group joining and summing then happen in memory. Requested ids that match no group get
 * no summary.
 */
using BririNia.Application.Features.ProductGroups;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductGroups;

public sealed class ProductGroupCategorySummaryQuery : IProductGroupCategorySummaryQuery
{
    private readonly CertContext _dbContext;

    public ProductGroupCategorySummaryQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<ProductGroupCategorySummaryDto>> GetProductGroupsCategorySummaryAsync(
        List<int> productGroupIds,
        CancellationToken cancellationToken)
    {
        var allGroups = await _dbContext.ProductGroups
            .AsNoTracking()
            .Where(pg => productGroupIds.Contains(pg.Id))
            .Select(pg => new
            {
                pg.Id,
                pg.Name,
                pg.ParentId,
            })
            .ToListAsync(cancellationToken);

        // Only requested groups without a parent roll up children, so a requested child group
        // keeps just its own counts. Only one level of children is fetched.
        var parentGroupIds = allGroups
            .Where(pg => !pg.ParentId.HasValue)
            .Select(pg => pg.Id)
            .ToList();

        var childGroups = new List<(int Id, int ParentId)>();
        // Skips the child query when no top-level group was requested, and leaves the child list
        // empty.
        if (parentGroupIds.Count > 0)
        {
            childGroups = (await _dbContext.ProductGroups
                .AsNoTracking()
                .Where(pg => pg.ParentId != null && parentGroupIds.Contains(pg.ParentId.Value))
                .Select(pg => new
                {
                    pg.Id,
                    ParentId = pg.ParentId!.Value,
                })
                .ToListAsync(cancellationToken))
                .Select(pg => (pg.Id, pg.ParentId))
                .ToList();
        }

        // For example, children 5 and 6 under parent 1 give {1: [5, 6]}.
        var childIdsByParentId = childGroups.GroupBy(cg => cg.ParentId).ToDictionary(g => g.Key, g => g.Select(cg => cg.Id).ToList());

        // All product group ids relevant (requested + children of parents).
        var allRelevantGroupIds = allGroups
            .Select(pg => pg.Id)
            .Concat(childGroups.Select(cg => cg.Id))
            .Distinct()
            .ToList();

        // Load relevant PAPG rows and count occurrences per product group and category.
        var groupedCounts = await _dbContext.ProductApprovalProductGroups
            .AsNoTracking()
            .Where(papg => allRelevantGroupIds.Contains(papg.ProductGroupId))
            .GroupBy(papg => new { papg.ProductGroupId, papg.ProductApproval.ApprovalType.Name })
            .Select(g => new
            {
                ProductGroupId = g.Key.ProductGroupId,
                Category = g.Key.Name,
                Count = g.Count()
            })
            .ToListAsync(cancellationToken);

        var countsByGroupId = groupedCounts
            .GroupBy(x => x.ProductGroupId)
            .ToDictionary(g => g.Key, g => g.ToList());

        var summaries = new List<ProductGroupCategorySummaryDto>(allGroups.Count);

        // Summaries follow the order in which the first query returned rows, not the order of
        // productGroupIds.
        foreach (var requestedGroup in allGroups)
        {
            var targetGroupIds = new List<int> { requestedGroup.Id };
            // For example, parent 1 with children 5 and 6 targets [1, 5, 6]. If group 1 has two
            // rows of type A and group 5 has three of A and one of B, the result is A 5, B 1 and
            // Total 6.
            if (!requestedGroup.ParentId.HasValue && childIdsByParentId.TryGetValue(requestedGroup.Id, out var childIds))
            {
                targetGroupIds.AddRange(childIds);
            }

            var aggregatedCounts = targetGroupIds
                .Where(countsByGroupId.ContainsKey)
                .SelectMany(id => countsByGroupId[id])
                .GroupBy(x => x.Category)
                .Select(g => new CategoryCountDto
                {
                    Category = g.Key,
                    Count = g.Sum(x => x.Count)
                })
                .OrderBy(x => x.Category)
                .ToList();

            summaries.Add(new ProductGroupCategorySummaryDto
            {
                ProductGroupId = requestedGroup.Id,
                ProductGroupName = requestedGroup.Name,
                CategoryCounts = aggregatedCounts,
                Total = aggregatedCounts.Sum(x => x.Count),
            });
        }

        return summaries;
    }
}
