/*
 * Counts distinct approvals from monthly snapshot rows and reads snapshot date bounds and
 * available years, all through EF Core queries on one injected context. Two sources are read: the
 * per-approval ApprovalSnapshots rows, filtered on valid status and issued date and counted by
 * distinct ApprovalId, and the compact ApprovalSnapshotCounts rows, whose stored Count values are
 * returned as they are. Each method builds and runs its own query, so calls need no order. The
 * list-taking methods return an empty result for empty input without querying. The legacy group
 * count loads joined rows and groups them in memory through CountLegacyGroups.
 */
using BririNia.Application.Features.ApprovalSnapshots;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ApprovalSnapshots;

/// <summary>
/// Implements the queries that use the approvals' snapshot data.
/// </summary>
public sealed class ApprovalSnapshotQuery : IApprovalSnapshotQuery
{
    /// <summary>The status id of a valid approval in the snapshot.</summary>
    private const int ValidApprovalStatusId = 1;

    /// <summary>The name of the group of approvals without a product group.</summary>
    private const string MissingProductGroupName = "Uten produktgruppe";

    /// <summary>The name of the group of approvals without a CPR group.</summary>
    private const string MissingCprGroupName = "Uten CPR-gruppe";

    /// <summary>
    /// Set once by the constructor and shared by every query method.
    /// </summary>
    private CertContext certContext;

    /// <summary>
    /// Creates the query.
    /// </summary>
    /// <param name="context">The Entity Framework context that the lookups use.</param>
    public ApprovalSnapshotQuery(CertContext context)
    {
        certContext = context;
    }

    /// <inheritdoc />
    public async Task<int> GetSnapshotCountAsync(int year, ApprovalTypeId? approvalTypeId = null,
        CancellationToken cancellationToken = default)
    {
        // An approval counts only if both its snapshot date and its issued date fall in the same
        // calendar year, compared through the Year property.
        IQueryable<ApprovalSnapshot> query = certContext.ApprovalSnapshots.Where(snapshot =>
            snapshot.SnapshotDate.Year == year &&
            snapshot.ApprovalStatusId == ValidApprovalStatusId &&
            snapshot.IssuedDate.HasValue &&
            snapshot.IssuedDate.Value.Year == year);

        // A null type counts every approval type.
        if (approvalTypeId.HasValue)
        {
            query = query.Where(snapshot => snapshot.ApprovalTypeId == approvalTypeId.Value);
        }

        // Distinct on ApprovalId makes an approval with several snapshot rows in the year count
        // once.
        return await query.Select(snapshot => snapshot.ApprovalId).Distinct().CountAsync(cancellationToken);
    }

    /// <inheritdoc />
    public Task<int> GetSnapshotCountForMonthsAsync(int year, ApprovalTypeId approvalTypeId, int startMonth,
        int endMonth, CancellationToken cancellationToken = default)
    {
        // Half-open ranges: startMonth 3 and endMonth 5 give snapshots from the first of month 3
        // up to but not including the first of month 6. A startMonth after endMonth gives an empty
        // range and a count of 0, and a month outside 1 to 12 throws from the DateTime constructor
        // before any query runs.
        DateTime snapshotStart = new DateTime(year, startMonth, 1);
        DateTime snapshotEndExclusive = new DateTime(year, endMonth, 1).AddMonths(1);
        DateTime issuedYearStart = new DateTime(year, 1, 1);
        DateTime issuedYearEndExclusive = issuedYearStart.AddYears(1);

        // The issued date may fall anywhere in the year, not only in the month range. TagWith puts
        // the method name into the generated SQL so the query can be found in database traces.
        return certContext.ApprovalSnapshots
            .TagWith(nameof(ApprovalSnapshotQuery) + "." + nameof(GetSnapshotCountForMonthsAsync))
            .Where(snapshot =>
                snapshot.SnapshotDate >= snapshotStart &&
                snapshot.SnapshotDate < snapshotEndExclusive &&
                snapshot.ApprovalTypeId == approvalTypeId &&
                snapshot.ApprovalStatusId == ValidApprovalStatusId &&
                snapshot.IssuedDate.HasValue &&
                snapshot.IssuedDate.Value >= issuedYearStart &&
                snapshot.IssuedDate.Value < issuedYearEndExclusive)
            .Select(snapshot => snapshot.ApprovalId)
            .Distinct()
            .CountAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<DateTime?> GetLatestSnapshotDateAsync(CancellationToken cancellationToken = default)
    {
        // The cast to DateTime? makes an empty table yield null instead of DateTime.MinValue.
        return await certContext.ApprovalSnapshots
            .OrderByDescending(snapshot => snapshot.SnapshotDate)
            .Select(snapshot => (DateTime?)snapshot.SnapshotDate)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<DateTime?> GetEarliestSnapshotDateAsync(CancellationToken cancellationToken = default)
    {
        // Same pattern as the latest date, sorted ascending.
        return await certContext.ApprovalSnapshots
            .OrderBy(snapshot => snapshot.SnapshotDate)
            .Select(snapshot => (DateTime?)snapshot.SnapshotDate)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public Task<DateTime?> GetEarliestCompactSnapshotDateAsync(CancellationToken cancellationToken = default)
    {
        // Reads the compact table without tracking; an empty table yields null.
        return certContext.ApprovalSnapshotCounts.AsNoTracking()
            .OrderBy(snapshot => snapshot.SnapshotDate)
            .Select(snapshot => (DateTime?)snapshot.SnapshotDate)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public Task<int> GetSnapshotCountForMonthAsync(int year, int month, ApprovalTypeId approvalTypeId,
        CancellationToken cancellationToken = default)
    {
        // The snapshot date must equal midnight on the first of the month exactly, and the issued
        // date must fall in that same month. For month 12, AddMonths rolls monthEnd over to
        // January of the next year.
        DateTime snapshotDate = new DateTime(year, month, 1);
        DateTime monthEnd = snapshotDate.AddMonths(1);

        return certContext.ApprovalSnapshots
            .Where(snapshot =>
                snapshot.SnapshotDate == snapshotDate &&
                snapshot.ApprovalTypeId == approvalTypeId &&
                snapshot.ApprovalStatusId == ValidApprovalStatusId &&
                snapshot.IssuedDate.HasValue &&
                snapshot.IssuedDate.Value >= snapshotDate &&
                snapshot.IssuedDate.Value < monthEnd)
            .Select(snapshot => snapshot.ApprovalId)
            .Distinct()
            .CountAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<List<int>> GetAvailableYearsAsync(CancellationToken cancellationToken = default)
    {
        // Distinct years in ascending order; an empty table gives an empty list.
        return await certContext.ApprovalSnapshots
            .Select(snapshot => snapshot.SnapshotDate.Year)
            .Distinct()
            .OrderBy(year => year)
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<List<int>> GetCompactAvailableYearsAsync(CancellationToken cancellationToken = default)
    {
        return await certContext.ApprovalSnapshotCounts.AsNoTracking()
            .Select(snapshot => snapshot.SnapshotDate.Year)
            .Distinct()
            .OrderBy(year => year)
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<Dictionary<(int Year, int Month, ApprovalTypeId TypeId), int>> GetSnapshotCountsForMonthsAsync(
        List<(int Year, int Month)> monthDates,
        List<ApprovalTypeId> approvalTypeIds,
        CancellationToken cancellationToken = default)
    {
        Dictionary<(int Year, int Month, ApprovalTypeId TypeId), int> snapshotCounts = new();

        // An empty list of months or types makes no pair possible, so the query is skipped.
        if (monthDates.Count == 0 || approvalTypeIds.Count == 0)
        {
            return snapshotCounts;
        }

        // Convert the month pairs to date values in memory first.
        // With a ValueTuple, EF Core may fail with
        // "Tuple parameters can only be used with Contains methods" in server evaluation.
        List<DateTime> snapshotDates = monthDates
            .Select(monthDate =>
                new DateTime(monthDate.Year, monthDate.Month, 1))
            .ToList();

        // One round trip covers all requested months and types. The issued-date bounds are
        // computed per row from that row's own snapshot date, so each approval counts only in the
        // month it was issued, and each group counts distinct approvals.
        var rows = await certContext.ApprovalSnapshots
            .TagWith(nameof(ApprovalSnapshotQuery) + "." + nameof(GetSnapshotCountsForMonthsAsync))
            .Where(snapshot =>
                snapshotDates.Contains(snapshot.SnapshotDate) &&
                approvalTypeIds.Contains(snapshot.ApprovalTypeId) &&
                snapshot.ApprovalStatusId == ValidApprovalStatusId &&
                snapshot.IssuedDate.HasValue &&
                snapshot.IssuedDate.Value >= snapshot.SnapshotDate &&
                snapshot.IssuedDate.Value < snapshot.SnapshotDate.AddMonths(1))
            .GroupBy(snapshot => new
            {
                Year = snapshot.SnapshotDate.Year,
                Month = snapshot.SnapshotDate.Month,
                TypeId = snapshot.ApprovalTypeId
            })
            .Select(group => new
            {
                group.Key.Year,
                group.Key.Month,
                group.Key.TypeId,
                Count = group.Select(snapshot => snapshot.ApprovalId).Distinct().Count()
            })
            .ToListAsync(cancellationToken);

        // Keys are the group keys from the query, so none repeat.
        Dictionary<(int Year, int Month, ApprovalTypeId TypeId), int> countsByKey = rows.ToDictionary(
            row => (row.Year, row.Month, row.TypeId),
            row => row.Count);

        // Every requested month and type pair first gets 0, so callers find an entry even where no
        // rows matched. TryAdd skips repeated months or types in the input.
        foreach ((int year, int month) in monthDates)
        {
            foreach (ApprovalTypeId typeId in approvalTypeIds)
            {
                snapshotCounts.TryAdd((year, month, typeId), 0);
            }
        }

        // Overwrites the zeros with real counts. Every row key comes from a requested month and
        // type, so no keys are added beyond the requested pairs.
        foreach (KeyValuePair<(int Year, int Month, ApprovalTypeId TypeId), int> pair in countsByKey)
        {
            snapshotCounts[(pair.Key.Year, pair.Key.Month, pair.Key.TypeId)] = pair.Value;
        }

        return snapshotCounts;
    }

    /// <inheritdoc />
    public async Task<List<ApprovalSnapshotTypeCount>> GetCompactTypeCountsAsync(
        List<DateTime> snapshotMonths,
        List<ApprovalTypeId> approvalTypeIds,
        CancellationToken cancellationToken = default)
    {
        // Empty input gives an empty list without a query.
        if (snapshotMonths.Count == 0 || approvalTypeIds.Count == 0)
        {
            return [];
        }

        // Returns the stored Count of each Type-category row as is. Pairs with no stored row are
        // absent from the result rather than zero-filled.
        return await certContext.ApprovalSnapshotCounts.AsNoTracking()
            .Where(snapshot =>
                snapshotMonths.Contains(snapshot.SnapshotDate) &&
                snapshot.Category == ApprovalSnapshotCategory.Type &&
                approvalTypeIds.Contains(snapshot.ApprovalTypeId))
            .Select(snapshot => new ApprovalSnapshotTypeCount(
                snapshot.SnapshotDate,
                snapshot.ApprovalTypeId,
                snapshot.Count))
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<List<ApprovalSnapshotTypeCount>> GetLegacyTypeCountsAsync(
        List<DateTime> snapshotMonths,
        List<ApprovalTypeId> approvalTypeIds,
        CancellationToken cancellationToken = default)
    {
        if (snapshotMonths.Count == 0 || approvalTypeIds.Count == 0)
        {
            return [];
        }

        // Only an upper bound applies to the issued date, so an approval issued in any earlier
        // month also counts. For example, a valid approval issued in month 1 with a snapshot in
        // month 4 counts for month 4 here, but not in GetSnapshotCountsForMonthsAsync.
        var rows = await certContext.ApprovalSnapshots.AsNoTracking()
            .Where(snapshot =>
                snapshotMonths.Contains(snapshot.SnapshotDate) &&
                approvalTypeIds.Contains(snapshot.ApprovalTypeId) &&
                snapshot.ApprovalStatusId == ValidApprovalStatusId &&
                snapshot.IssuedDate.HasValue &&
                snapshot.IssuedDate.Value < snapshot.SnapshotDate.AddMonths(1))
            .GroupBy(snapshot => new { snapshot.SnapshotDate, snapshot.ApprovalTypeId })
            .Select(group => new
            {
                group.Key.SnapshotDate,
                group.Key.ApprovalTypeId,
                Count = group.Select(snapshot => snapshot.ApprovalId).Distinct().Count()
            })
            .ToListAsync(cancellationToken);

        // Converts the anonymous rows to records in memory; month and type pairs with no rows are
        // absent.
        return rows.Select(row =>
                new ApprovalSnapshotTypeCount(row.SnapshotDate, row.ApprovalTypeId, row.Count))
            .ToList();
    }

    /// <inheritdoc />
    public async Task<List<ApprovalSnapshotGroupCount>> GetCompactGroupCountsAsync(
        List<DateTime> snapshotMonths,
        CancellationToken cancellationToken = default)
    {
        // Empty input gives an empty list without a query.
        if (snapshotMonths.Count == 0)
        {
            return [];
        }

        // Takes every non-Type category. A null GroupName becomes the CPR missing-group name for
        // CprGroup rows and the product missing-group name for any other category.
        return await certContext.ApprovalSnapshotCounts.AsNoTracking()
            .Where(snapshot =>
                snapshotMonths.Contains(snapshot.SnapshotDate) &&
                snapshot.Category != ApprovalSnapshotCategory.Type)
            .Select(snapshot => new ApprovalSnapshotGroupCount(
                snapshot.SnapshotDate,
                snapshot.Category,
                snapshot.ApprovalTypeId,
                snapshot.GroupId,
                snapshot.GroupName ?? (snapshot.Category == ApprovalSnapshotCategory.CprGroup ? MissingCprGroupName : MissingProductGroupName),
                snapshot.Count))
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<List<ApprovalSnapshotGroupCount>> GetLegacyGroupCountsAsync(
        List<DateTime> snapshotMonths,
        CancellationToken cancellationToken = default)
    {
        if (snapshotMonths.Count == 0)
        {
            return [];
        }

        // A base query that is not yet run; each of the two queries below composes on it and runs
        // as its own SQL statement.
        IQueryable<ApprovalSnapshot> snapshots = certContext.ApprovalSnapshots.AsNoTracking()
            .Where(snapshot => snapshotMonths.Contains(snapshot.SnapshotDate))
            .WhereCountable();

        // A left join over the approval types listed in
        // ApprovalSnapshotRules.ProductGroupApprovalTypeIds. A snapshot linked to k product groups
        // yields k rows, and an unlinked snapshot yields one row with a null link.
        List<ApprovalSnapshotRules.LegacyGroupRow> productGroupRows = await (
                from snapshot in snapshots.Where(snapshot => ApprovalSnapshotRules.ProductGroupApprovalTypeIds.Contains(snapshot.ApprovalTypeId))
                join link in certContext.ProductApprovalProductGroups.AsNoTracking()
                    on snapshot.ApprovalId equals link.ProductApprovalId into links
                from link in links.DefaultIfEmpty()
                select new ApprovalSnapshotRules.LegacyGroupRow
                {
                    // With no link, GroupId is null and the name is the missing-group name. A
                    // linked group whose name is null falls back to the same name.
                    SnapshotDate = snapshot.SnapshotDate,
                    ApprovalTypeId = snapshot.ApprovalTypeId,
                    GroupId = link == null ? null : link.ProductGroupId,
                    ApprovalId = snapshot.ApprovalId,
                    GroupName = (link == null ? null : link.ProductGroup!.Name) ?? MissingProductGroupName
                })
            .ToListAsync(cancellationToken);

        // Same left join for CPR approvals only, against the CPR group links.
        List<ApprovalSnapshotRules.LegacyGroupRow> cprGroupRows = await (
                from snapshot in snapshots.Where(snapshot => snapshot.ApprovalTypeId == ApprovalTypeId.Cpr)
                join link in certContext.ProductApprovalCprGroups.AsNoTracking()
                    on snapshot.ApprovalId equals link.ProductApprovalId into links
                from link in links.DefaultIfEmpty()
                select new ApprovalSnapshotRules.LegacyGroupRow
                {
                    // Same null handling as the product rows, using the CPR missing-group name.
                    SnapshotDate = snapshot.SnapshotDate,
                    ApprovalTypeId = snapshot.ApprovalTypeId,
                    GroupId = link == null ? null : link.CprGroupId,
                    ApprovalId = snapshot.ApprovalId,
                    GroupName = (link == null ? null : link.CprGroup!.Name) ?? MissingCprGroupName
                })
            .ToListAsync(cancellationToken);

        // Product group counts come first, followed by the CPR group counts.
        return CountLegacyGroups(productGroupRows, ApprovalSnapshotCategory.ProductGroup)
            .Concat(CountLegacyGroups(cprGroupRows, ApprovalSnapshotCategory.CprGroup))
            .ToList();
    }

    // An approval counts once in each group it is linked to, and once in the missing group when it has no link.
    private static IEnumerable<ApprovalSnapshotGroupCount> CountLegacyGroups(
        IEnumerable<ApprovalSnapshotRules.LegacyGroupRow> rows,
        ApprovalSnapshotCategory category) =>
        rows.GroupBy(row => (row.SnapshotDate, row.ApprovalTypeId, row.GroupId, row.GroupName))
            .Select(group => new ApprovalSnapshotGroupCount(
                group.Key.SnapshotDate,
                category,
                group.Key.ApprovalTypeId,
                group.Key.GroupId,
                group.Key.GroupName,
                group.Select(row => row.ApprovalId).Distinct().Count()));

    private static readonly ApprovalTypeId[] ProductGroupApprovalTypeIds =
    [
        ApprovalTypeId.CprMon_v4_0,
        ApprovalTypeId.CprMon_v5_2
    ];

}
