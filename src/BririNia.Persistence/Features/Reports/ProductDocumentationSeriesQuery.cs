/*
 * Builds a year's monthly approval-count series for a product documentation report. It mixes
 * stored snapshot counts for past months with counts computed live from the approval tables for
 * the current period. GetCountsAsync drives the flow: it builds the month starts and asks
 * GetSnapshotSourcesAsync which historical months have snapshot data. It then pulls type and group
 * counts for those months through the snapshot query and appends live counts stamped with the live
 * period's start. Months with neither snapshot nor live data simply have no count rows.
 */
using BririNia.Application.Features.ApprovalSnapshots;
using BririNia.Application.Features.Reports;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Reports;

public sealed class ProductDocumentationSeriesQuery(
    CertContext context,
    IApprovalSnapshotQuery snapshotQuery) : IProductDocumentationSeriesQuery {
    /// <summary>
    /// Only GTIN approvals with this status id count in the live type totals; product and
    /// product-group approvals are counted without any status check.
    /// </summary>
    private const int ValidApprovalStatusId = 1;
    /// <summary>
    /// Fallback label for live product-group rows whose group name is null or whitespace.
    /// </summary>
    private const string MissingProductGroupName = "Uten produktgruppe";
    /// <summary>
    /// Fallback label for live CPR-group rows whose group name is null or whitespace.
    /// </summary>
    private const string MissingCprGroupName = "Uten CPR-gruppe";
    /// <summary>
    /// Union of the product and product-group sets below, passed to the snapshot count queries so
    /// both kinds come back in one query per count shape.
    /// </summary>
    private static readonly ApprovalTypeId[] AnalyticsApprovalTypeIds =
    [
        ApprovalTypeId.Product,
        ApprovalTypeId.ProductGroup,
        ApprovalTypeId.Gtin,
        ApprovalTypeId.Nrf,
        ApprovalTypeId.Nobb,
    ];
    /// <summary>
    /// Passed to GetCoveredApprovalTypesAsync to list the product-level types the report covers;
    /// the next array does the same for product groups.
    /// </summary>
    private static readonly ApprovalTypeId[] ProductApprovalTypeIds =
    [
        ApprovalTypeId.Product,
        ApprovalTypeId.Gtin,
        ApprovalTypeId.Nrf,
        ApprovalTypeId.Nobb,
    ];
    private static readonly ApprovalTypeId[] ProductGroupApprovalTypeIds =
    [
        ApprovalTypeId.ProductGroup,
    ];

    /// <summary>
    /// Delegates entirely to the shared report helper, so the available years come from the
    /// snapshot query rather than from anything computed here.
    /// </summary>
    public Task<List<int>> GetAvailableYearsAsync(
        int currentYear,
        CancellationToken cancellationToken) =>
        ReportAvailableYears.GetAsync(snapshotQuery, currentYear, cancellationToken);

    public async Task<ProductDocumentationSeriesCounts> GetCountsAsync(
        ProductDocumentationSeriesCountsRequest request,
        CancellationToken cancellationToken) {
        List<DateTime> monthStarts = ReportPeriodCounts.CreateMonthStarts(request.Year);
        List<DateTime> historicalMonths = ReportPeriodCounts.GetHistoricalMonthStarts(
            monthStarts,
            request.LivePeriod);
        // Only historical months are looked up here; the live period is filled later from the
        // approval tables instead.
        Dictionary<DateTime, ProductDocumentationSnapshotSource> snapshotSources = await GetSnapshotSourcesAsync(
            historicalMonths,
            cancellationToken);
        // Keeps the month starts found in the source map in calendar order; a month with no row in
        // either snapshot table is left out and gets no historical counts.
        List<DateTime> snapshotMonths =
            [.. monthStarts.Where(month => snapshotSources.TryGetValue(month, out ProductDocumentationSnapshotSource source)
                && source == ProductDocumentationSnapshotSource.ApprovalSnapshot)];
        List<ProductDocumentationApprovalType> products = await snapshotQuery.GetCoveredApprovalTypesAsync(
            ProductApprovalTypeIds,
            cancellationToken);
        List<ProductDocumentationApprovalType> productGroups = await snapshotQuery.GetCoveredApprovalTypesAsync(
            ProductGroupApprovalTypeIds,
            cancellationToken);
        // Skipping the call when no month qualifies avoids querying with an empty month list;
        // otherwise the snapshot rows are mapped through ToTypeCount.
        List<ProductDocumentationTypeCount> typeCounts =
            snapshotMonths.Count == 0
                ? []
                : [.. (await snapshotQuery.GetApprovalTypeCountsAsync(
                    snapshotMonths,
                    AnalyticsApprovalTypeIds,
                    cancellationToken))
                    .Select(ToTypeCount)];
        List<ProductDocumentationGroupCount> groupCounts =
            snapshotMonths.Count == 0
                ? []
                : [.. (await snapshotQuery.GetApprovalGroupCountsAsync(
                    snapshotMonths,
                    AnalyticsApprovalTypeIds,
                    cancellationToken))
                    .Select(ToGroupCount)];

        // Live rows are appended after the snapshot rows and dated at the live period's start, so
        // callers receive one combined list per count shape.
        if (request.LivePeriod is not null) {
            typeCounts.AddRange(await GetLiveTypeCountsAsync(request.LivePeriod, cancellationToken));
            groupCounts.AddRange(await GetLiveGroupCountsAsync(request.LivePeriod, cancellationToken));
        }

        return new ProductDocumentationSeriesCounts(
            monthStarts,
            products,
            productGroups,
            typeCounts,
            groupCounts);
    }

    private async Task<Dictionary<DateTime, ProductDocumentationSnapshotSource>> GetSnapshotSourcesAsync(
        List<DateTime> historicalMonths,
        CancellationToken cancellationToken) {
        // With no historical months there is nothing to look up, so both database queries are
        // skipped.
        if (historicalMonths.Count == 0) {
            return [];
        }

        // Compact snapshots supersede detailed snapshot tables when both exist for the same month.
        List<DateTime> compactMonths = await context.ApprovalSnapshotCounts
            .AsNoTracking()
            .Where(snapshot => historicalMonths.Contains(snapshot.SnapshotDate))
            .Select(snapshot => snapshot.SnapshotDate)
            .Distinct()
            .ToListAsync(cancellationToken);
        Dictionary<DateTime, ProductDocumentationSnapshotSource> result = (await context.ApprovalSnapshots
            .AsNoTracking()
            .Where(snapshot => historicalMonths.Contains(snapshot.SnapshotDate))
            .Select(snapshot => snapshot.SnapshotDate)
            .Distinct()
            .ToListAsync(cancellationToken))
            .ToDictionary(
                month => month,
                _ => ProductDocumentationSnapshotSource.ApprovalSnapshot);

        // Every month found in either snapshot table ends up mapped to ApprovalSnapshot; this loop
        // adds compact-only months and rewrites months already taken from the detailed table with
        // the same value.
        foreach (DateTime month in compactMonths) {
            result[month] = ProductDocumentationSnapshotSource.ApprovalSnapshot;
        }

        return result;
    }

    private async Task<List<ProductDocumentationTypeCount>> GetLiveTypeCountsAsync(
        ProductDocumentationLivePeriod livePeriod,
        CancellationToken cancellationToken) {
        // Overlap test shared by every live count: an approval counts when it starts before the
        // exclusive end and has not ended before PeriodStart. For a period starting March 1, an
        // approval whose ToDate is exactly March 1 is still included, because the ToDate check is
        // inclusive.
        DateTime issuedUntil = ReportPeriodCounts.GetExclusiveEnd(livePeriod.PeriodEnd);
        var rows = await context.GtinApprovals
            .AsNoTracking()
            .Where(approval => approval.FromDate < issuedUntil
                && approval.StatusId == ValidApprovalStatusId
                && approval.ToDate >= livePeriod.PeriodStart)
            .GroupBy(approval => approval.ApprovalTypeId)
            .Select(group => new {
                TypeId = group.Key,
                Count = group.Count(),
            })
            .ToListAsync(cancellationToken);
        // Every GTIN-table row is dated at PeriodStart, which is where the live period appears in
        // the series.
        List<ProductDocumentationTypeCount> result =
            [.. rows.Select(count => new ProductDocumentationTypeCount(
                livePeriod.PeriodStart,
                count.TypeId,
                count.Count))];

        // Product approvals are counted in their own table, restricted to the Product type, and
        // always added as one entry, even when the count is zero.
        result.Add(new(
            livePeriod.PeriodStart,
            ApprovalTypeId.Product,
            await context.ProductApprovals
                .AsNoTracking()
                .CountAsync(
                    approval => approval.ApprovalTypeId == ApprovalTypeId.Product
                        && approval.FromDate < issuedUntil
                        && approval.ToDate >= livePeriod.PeriodStart,
                    cancellationToken)));
        // Product-group approvals also get exactly one entry, filtered only by the date overlap.
        result.Add(new(
            livePeriod.PeriodStart,
            ApprovalTypeId.ProductGroup,
            await context.ProductGroupApprovals
                .AsNoTracking()
                .CountAsync(
                    approval => approval.FromDate < issuedUntil
                        && approval.ToDate >= livePeriod.PeriodStart,
                    cancellationToken)));

        // Drops any grouped GTIN row whose type is None; the two entries added explicitly carry
        // concrete types and always remain.
        return result
            .Where(count => count.ApprovalTypeId != ApprovalTypeId.None)
            .ToList();
    }

    private async Task<List<ProductDocumentationGroupCount>> GetLiveGroupCountsAsync(
        ProductDocumentationLivePeriod livePeriod,
        CancellationToken cancellationToken) {
        DateTime issuedUntil = ReportPeriodCounts.GetExclusiveEnd(livePeriod.PeriodEnd);
        // Groups product approvals per approval type and product group; the name is part of the
        // key so it can be returned without a second lookup.
        var productGroupRows = await context.ProductApprovals
            .AsNoTracking()
            .Where(approval => approval.FromDate < issuedUntil
                && approval.ToDate >= livePeriod.PeriodStart
                && approval.ApprovalTypeId != ApprovalTypeId.None)
            .GroupBy(approval => new {
                approval.ApprovalTypeId,
                GroupId = approval.Product.ProductGroupId,
                GroupName = approval.Product.ProductGroup!.Name,
            })
            .Select(group => new {
                group.Key.ApprovalTypeId,
                group.Key.GroupId,
                group.Key.GroupName,
                Count = group.Count(),
            })
            .ToListAsync(cancellationToken);
        // Same filter as above but grouped by CPR group, so each matching approval is counted once
        // in each category.
        var cprGroupRows = await context.ProductApprovals
            .AsNoTracking()
            .Where(approval => approval.FromDate < issuedUntil
                && approval.ToDate >= livePeriod.PeriodStart
                && approval.ApprovalTypeId != ApprovalTypeId.None)
            .GroupBy(approval => new {
                approval.ApprovalTypeId,
                GroupId = approval.Product.CprGroupId,
                GroupName = approval.Product.CprGroup!.Name,
            })
            .Select(group => new {
                group.Key.ApprovalTypeId,
                group.Key.GroupId,
                group.Key.GroupName,
                Count = group.Count(),
            })
            .ToListAsync(cancellationToken);

        // Both row sets go into one list, told apart by category; a null or blank group name is
        // replaced by that category's fallback label, while the group id passes through unchanged.
        return [
            .. productGroupRows.Select(row => new ProductDocumentationGroupCount(
                livePeriod.PeriodStart,
                ApprovalSnapshotCategory.ProductGroup,
                row.ApprovalTypeId,
                row.GroupId,
                string.IsNullOrWhiteSpace(row.GroupName)
                    ? MissingProductGroupName
                    : row.GroupName,
                row.Count)),
            .. cprGroupRows.Select(row => new ProductDocumentationGroupCount(
                livePeriod.PeriodStart,
                ApprovalSnapshotCategory.CprGroup,
                row.ApprovalTypeId,
                row.GroupId,
                string.IsNullOrWhiteSpace(row.GroupName)
                    ? MissingCprGroupName
                    : row.GroupName,
                row.Count)),
        ];
    }

    /// <summary>
    /// Field-for-field copy of a snapshot row into the report's type-count shape, with the snapshot
    /// date serving as the row's month.
    /// </summary>
    private static ProductDocumentationTypeCount ToTypeCount(
        ApprovalSnapshotTypeCount count) =>
        new(count.SnapshotDate, count.ApprovalTypeId, count.Count);

    /// <summary>
    /// Same mapping for group rows; snapshot group names pass through as stored, without the
    /// fallback labels that live rows receive.
    /// </summary>
    private static ProductDocumentationGroupCount ToGroupCount(
        ApprovalSnapshotGroupCount count) =>
        new(
            count.SnapshotDate,
            count.Category,
            count.ApprovalTypeId,
            count.GroupId,
            count.GroupName,
            count.Count);
}
