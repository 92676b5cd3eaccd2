/*
 * Builds the dashboard's counts of valid approvals per approval type, and optionally per product
 * group or CPR group, over either a range of years or the months of one year. Each period is keyed
 * by a month-start DateTime. Past months are read through the snapshot query, which tries compact
 * snapshots first and legacy snapshots second, while the current month is counted live from the
 * approval tables. Live counting uses raw SQL on a relational provider and LINQ over the EF sets
 * otherwise. Type metadata is loaded once per request and supplies the code and name of every
 * series.
 */
using System.Data;
using BririNia.Application.Features.ApprovalSnapshots;
using BririNia.Application.Features.Reports;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BririNia.Persistence.Features.Reports;

/// <summary>
/// The snapshot query serves all past months; the optional TimeProvider decides which month counts
/// as current and so which month is counted live.
/// </summary>
public sealed class DashboardApprovalSeriesQuery(
    CertContext context,
    IApprovalSnapshotQuery snapshotQuery,
    TimeProvider? timeProvider = null) : IDashboardApprovalSeriesQuery
{
    private readonly CertContext _context = context;
    private readonly IApprovalSnapshotQuery _snapshotQuery = snapshotQuery;
    /// <summary>
    /// Falling back to TimeProvider.System lets tests inject a fixed clock while production uses
    /// the machine's local time.
    /// </summary>
    private readonly TimeProvider _timeProvider = timeProvider ?? TimeProvider.System;
    private const int ValidApprovalStatusId = 1;
    /// <summary>
    /// Placeholder group names used for approvals with no group link, and for links whose group
    /// name is blank or whose group row is absent.
    /// </summary>
    private const string MissingProductGroupName = "Uten produktgruppe";
    private const string MissingCprGroupName = "Uten CPR-gruppe";
    /// <summary>
    /// These equal the entity class names and are compared with the Discriminator column in the raw
    /// SQL, which tells product approvals from person approvals in the shared Approvals table.
    /// </summary>
    private const string ProductApprovalDiscriminator = nameof(ProductApproval);
    private const string PersonApprovalDiscriminator = nameof(PersonApproval);
    /// <summary>
    /// The order of this array is the order of the type series in the response, and the array is
    /// also the type filter passed to both snapshot type-count queries.
    /// </summary>
    private static readonly ApprovalTypeId[] DashboardApprovalTypeIds =
    [
        ApprovalTypeId.TechnicalApproval,
        ApprovalTypeId.ProductCertificate,
        ApprovalTypeId.Cpr,
        ApprovalTypeId.PersonCertification
    ];
    /// <summary>
    /// Types that are broken down by product group; Cpr approvals are broken down by CPR group
    /// instead, and person certifications get no group breakdown.
    /// </summary>
    private static readonly ApprovalTypeId[] ProductGroupApprovalTypeIds =
    [
        ApprovalTypeId.TechnicalApproval,
        ApprovalTypeId.ProductCertificate
    ];

    /// <summary>
    /// Any mode other than "yearly", including null, produces the monthly view; startYear and
    /// endYear apply only to yearly, and year applies only to monthly.
    /// </summary>
    public async Task<AllValidApprovalsPerYearResponse> GetAllValidApprovalsCountPerYear(
        string mode,
        CancellationToken cancellationToken,
        int? startYear = null,
        int? endYear = null,
        int? year = null,
        bool includeGroups = false)
    {
        // A single "now" is passed down to every builder, so the current-month test and the live
        // issued-date cutoff agree throughout one request.
        var now = _timeProvider.GetLocalNow().DateTime;
        // Metadata and snapshot start year are fetched before branching because both response
        // shapes need them.
        var typeMetadata = await GetApprovalTypeMetadataAsync(cancellationToken);
        var snapshotStartYear = await GetSnapshotStartYearAsync(cancellationToken);

        if (mode == "yearly")
        {
            return await BuildYearlyResponseAsync(now, typeMetadata, snapshotStartYear, startYear, endYear, includeGroups, cancellationToken);
        }

        return await BuildMonthlyResponseAsync(now, typeMetadata, snapshotStartYear, year, includeGroups, cancellationToken);
    }

    private async Task<AllValidApprovalsPerYearResponse> BuildMonthlyResponseAsync(
        DateTime now,
        Dictionary<ApprovalTypeId, ApprovalTypeMeta> typeMetadata,
        int? snapshotStartYear,
        int? year,
        bool includeGroups,
        CancellationToken cancellationToken)
    {
        // With no year given, the current year is shown.
        var targetYear = year ?? now.Year;
        // For the current year the months stop at the present month; any other year, including a
        // future one, gets all twelve, and its months are all treated as past. For example, if now
        // falls in May of the target year, maxMonth is 5 and the labels run January to May.
        var maxMonth = targetYear == now.Year ? now.Month : 12;
        // Guarantees at least one month, so the range below is never empty.
        maxMonth = Math.Max(maxMonth, 1);

        var monthStarts = Enumerable
            .Range(1, maxMonth)
            .Select(month => new DateTime(targetYear, month, 1))
            .ToList();
        // Month labels are full month names in Norwegian Bokmål, for example "januar", and they
        // follow the same order as the count arrays.
        var culture = System.Globalization.CultureInfo.CreateSpecificCulture("nb-NO");
        var labels = monthStarts.Select(month => month.ToString("MMMM", culture)).ToArray();

        // Every series holds one count per entry of monthStarts, so Labels[i] and Counts[i] refer
        // to the same month.
        var typeSeries = await BuildApprovalTypeSeriesAsync(monthStarts, now, typeMetadata, cancellationToken);
        // Group series are computed only on request; otherwise GroupData stays null.
        var groupSeries = includeGroups
            ? await BuildGroupSeriesAsync(monthStarts, now, typeMetadata, cancellationToken)
            : null;

        return new AllValidApprovalsPerYearResponse
        {
            Data = typeSeries,
            GroupData = groupSeries,
            Labels = labels,
            StartingYear = targetYear.ToString(System.Globalization.CultureInfo.InvariantCulture),
            EndingYear = targetYear.ToString(System.Globalization.CultureInfo.InvariantCulture),
            SnapshotStartYear = snapshotStartYear
        };
    }

    private async Task<AllValidApprovalsPerYearResponse> BuildYearlyResponseAsync(
        DateTime now,
        Dictionary<ApprovalTypeId, ApprovalTypeMeta> typeMetadata,
        int? snapshotStartYear,
        int? startYear,
        int? endYear,
        bool includeGroups,
        CancellationToken cancellationToken)
    {
        // The current year is always among the available years, so an empty snapshot store still
        // yields a one-year range.
        var availableYears = await GetAvailableSnapshotYearsAsync(now.Year, cancellationToken);
        // Bounds that are not given default to the earliest and latest available years; the Count
        // checks only guard Min and Max against an empty list.
        var actualStartYear = startYear ?? (availableYears.Count > 0 ? availableYears.Min() : now.Year);
        var actualEndYear = endYear ?? (availableYears.Count > 0 ? availableYears.Max() : now.Year);
        // Reversed bounds are swapped rather than rejected, so startYear equal to endYear plus 2
        // gives the same three years as the ordered pair.
        if (actualEndYear < actualStartYear)
        {
            (actualStartYear, actualEndYear) = (actualEndYear, actualStartYear);
        }
        // The range is inclusive: bounds 3 and 5 apart by two give Count = 3 years.
        var years = Enumerable.Range(actualStartYear, actualEndYear - actualStartYear + 1).ToList();
        // Each year is represented by a single month: December for past and future years, or the
        // current month for the current year, which makes the current year's value a live count
        // and every other year's value its December snapshot.
        var periodMonthStarts = years
            .Select(y => y == now.Year ? new DateTime(now.Year, now.Month, 1) : new DateTime(y, 12, 1))
            .ToList();

        var typeSeries = await BuildApprovalTypeSeriesAsync(periodMonthStarts, now, typeMetadata, cancellationToken);
        var groupSeries = includeGroups
            ? await BuildGroupSeriesAsync(periodMonthStarts, now, typeMetadata, cancellationToken)
            : null;

        return new AllValidApprovalsPerYearResponse
        {
            Data = typeSeries,
            GroupData = groupSeries,
            Labels = years.Select(y => y.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray(),
            StartingYear = actualStartYear.ToString(System.Globalization.CultureInfo.InvariantCulture),
            EndingYear = actualEndYear.ToString(System.Globalization.CultureInfo.InvariantCulture),
            SnapshotStartYear = snapshotStartYear
        };
    }

    /// <summary>
    /// Merges group counts from three sources into one series per category, type and group, with
    /// one count slot per period month; months with no row for a group stay 0.
    /// </summary>
    private async Task<List<ApprovalGroupPerYearData>> BuildGroupSeriesAsync(
        List<DateTime> periodMonthStarts,
        DateTime now,
        Dictionary<ApprovalTypeId, ApprovalTypeMeta> typeMetadata,
        CancellationToken cancellationToken)
    {
        // The current month never comes from snapshots; it is counted live below only if it is
        // among the requested periods.
        var currentMonthStart = new DateTime(now.Year, now.Month, 1);
        // Distinct keeps the snapshot query from receiving the same month twice.
        var historicalMonthStarts = periodMonthStarts
            .Where(monthStart => monthStart != currentMonthStart)
            .Distinct()
            .ToList();

        // Compact snapshots are tried first for all past months.
        var compactRows = await GetGroupCountsFromCompactSnapshotsAsync(historicalMonthStarts, cancellationToken);
        // A month counts as covered by compact data as soon as it has any compact group row,
        // whatever the type or group.
        var compactMonths = compactRows
            .Select(row => row.SnapshotDate)
            .Distinct()
            .ToHashSet();
        // Only the months with no compact group rows at all fall back to legacy snapshots, so the
        // two sources never both supply the same month here.
        var legacyMonthStarts = historicalMonthStarts
            .Where(monthStart => !compactMonths.Contains(monthStart))
            .ToList();
        // Legacy rows are read only for those uncovered months.
        var legacyRows = await GetGroupCountsFromLegacySnapshotsAsync(legacyMonthStarts, cancellationToken);
        // Live rows are dated with the current month start, so they line up with the period entry
        // for the current month.
        var liveRows = periodMonthStarts.Contains(currentMonthStart)
            ? await GetLiveGroupCountsAsync(now, cancellationToken)
            : new List<GroupCountRow>();

        // After concatenation, each row's SnapshotDate decides which slot of the Counts arrays it
        // fills.
        var rows = compactRows.Concat(legacyRows).Concat(liveRows).ToList();
        // Maps each period month to its slot; ToDictionary needs the month starts to be distinct,
        // which both callers' lists are.
        var monthIndexes = periodMonthStarts
            .Select((monthStart, index) => (monthStart, index))
            .ToDictionary(x => x.monthStart, x => x.index);
        var series = new Dictionary<string, ApprovalGroupPerYearData>();

        foreach (var row in rows)
        {
            // Rows dated outside the requested periods are skipped.
            if (!monthIndexes.TryGetValue(row.SnapshotDate, out var monthIndex))
            {
                continue;
            }

            // The key ignores the group name, so rows for one group id with differing names merge
            // into a single series; all rows without a group id for a given category and type
            // share the "none" key.
            var key = GetGroupSeriesKey(row);
            // The first row seen for a key creates its series with a zeroed Counts array of the
            // full period length.
            if (!series.TryGetValue(key, out var item))
            {
                // The indexer throws if the row's approval type has no ApprovalType row in the
                // metadata.
                var meta = typeMetadata[row.ApprovalTypeId];
                item = new ApprovalGroupPerYearData
                {
                    GroupCategory = GetGroupCategoryLabel(row.Category),
                    GroupId = row.GroupId,
                    GroupName = row.GroupName,
                    ApprovalType = meta.Code,
                    ApprovalTypeName = meta.Name,
                    Counts = new int[periodMonthStarts.Count]
                };
                series[key] = item;
            }

            // Assigning rather than adding means a later row for the same key and month replaces
            // an earlier one.
            item.Counts[monthIndex] = row.Count;
            // The displayed name becomes the last non-blank name seen for the group.
            if (!string.IsNullOrWhiteSpace(row.GroupName))
            {
                item.GroupName = row.GroupName;
            }
        }

        // Groups with the highest count in the last period come first, with ties ordered by type
        // code and then group name; an empty Counts array sorts as 0.
        return series.Values
            .OrderByDescending(series => series.Counts.LastOrDefault())
            .ThenBy(series => series.ApprovalType)
            .ThenBy(series => series.GroupName)
            .ToList();
    }

    /// <summary>
    /// Converts compact snapshot group counts into the shared row shape so they can be merged with
    /// legacy and live rows.
    /// </summary>
    private async Task<List<GroupCountRow>> GetGroupCountsFromCompactSnapshotsAsync(
        List<DateTime> monthStarts,
        CancellationToken cancellationToken)
    {
        var rows = await _snapshotQuery.GetCompactGroupCountsAsync(monthStarts, cancellationToken);

        return rows
            .Select(row => new GroupCountRow(row.SnapshotDate, row.Category, row.ApprovalTypeId, row.GroupId, row.GroupName, row.Count))
            .ToList();
    }

    /// <summary>
    /// Same conversion as for compact rows, applied to the legacy snapshot group counts.
    /// </summary>
    private async Task<List<GroupCountRow>> GetGroupCountsFromLegacySnapshotsAsync(
        List<DateTime> monthStarts,
        CancellationToken cancellationToken)
    {
        var rows = await _snapshotQuery.GetLegacyGroupCountsAsync(monthStarts, cancellationToken);

        return rows
            .Select(row => new GroupCountRow(row.SnapshotDate, row.Category, row.ApprovalTypeId, row.GroupId, row.GroupName, row.Count))
            .ToList();
    }

    /// <summary>
    /// Counts current valid approvals per product group and per CPR group, each dated at the
    /// current month start.
    /// </summary>
    private async Task<List<GroupCountRow>> GetLiveGroupCountsAsync(DateTime now, CancellationToken cancellationToken)
    {
        // Non-relational providers, such as the in-memory provider, cannot run the raw SQL and go
        // through the LINQ path instead.
        if (!_context.Database.IsRelational())
        {
            return await GetLiveGroupCountsFromEfAsync(now, cancellationToken);
        }

        var currentMonthStart = new DateTime(now.Year, now.Month, 1);
        // One SQL read fetches all three product-approval types; the result is then split in
        // memory into the product-group set and the CPR set.
        var liveProductApprovals = await GetLiveApprovalsFromSqlAsync(
            ProductApprovalDiscriminator,
            now,
            [ApprovalTypeId.TechnicalApproval, ApprovalTypeId.ProductCertificate, ApprovalTypeId.Cpr],
            cancellationToken);

        // Technical approvals and product certificates are broken down by product group.
        var productRows = await BuildLiveProductGroupRowsAsync(
            currentMonthStart,
            liveProductApprovals.Where(approval => ProductGroupApprovalTypeIds.Contains(approval.ApprovalTypeId)).ToList(),
            cancellationToken);
        // Cpr approvals are broken down by CPR group.
        var cprRows = await BuildLiveCprGroupRowsAsync(
            currentMonthStart,
            liveProductApprovals.Where(approval => approval.ApprovalTypeId == ApprovalTypeId.Cpr).ToList(),
            cancellationToken);

        return productRows.Concat(cprRows).ToList();
    }

    /// <summary>
    /// LINQ variant of the live group count: loads valid issued approvals and their links, then
    /// groups in memory, counting distinct approval ids per type, group id and group name.
    /// </summary>
    private async Task<List<GroupCountRow>> GetLiveGroupCountsFromEfAsync(DateTime now, CancellationToken cancellationToken)
    {
        var currentMonthStart = new DateTime(now.Year, now.Month, 1);
        // Both IssuedDate conditions are needed: approvals with no issue date or an issue date
        // after now are excluded.
        var productGroupApprovals = await _context.Set<ProductApproval>()
            .AsNoTracking()
            .Where(approval => ProductGroupApprovalTypeIds.Contains(approval.ApprovalTypeId))
            .Where(approval => approval.ApprovalStatusId == ValidApprovalStatusId)
            .Where(approval => approval.IssuedDate != null)
            .Where(approval => approval.IssuedDate <= now)
            .ToListAsync(cancellationToken);
        var productGroupApprovalIds = productGroupApprovals
            .Select(approval => approval.Id)
            .Distinct()
            .ToList();
        // Only links belonging to the loaded approvals are fetched, using their distinct ids.
        var productGroupLinks = await _context.ProductApprovalProductGroups
            .AsNoTracking()
            .Where(link => productGroupApprovalIds.Contains(link.ProductApprovalId))
            .ToListAsync(cancellationToken);
        // Links are joined in memory to the product group set to attach each group's name.
        var productGroupLinkRows = productGroupLinks
            .Join(_context.ProductGroups.AsNoTracking(), link => link.ProductGroupId, productGroup => productGroup.Id, (link, productGroup) => new
            {
                link.ProductApprovalId,
                link.ProductGroupId,
                GroupName = productGroup == null ? MissingProductGroupName : productGroup.Name
            })
            .ToList();
        // The left join through DefaultIfEmpty keeps approvals without any link; they fall into a
        // null-id group named with the product placeholder. An approval linked to two groups
        // counts once in each of them.
        var productGroupCounts = productGroupApprovals
            .GroupJoin(
                productGroupLinkRows,
                approval => approval.Id,
                link => link.ProductApprovalId,
                (approval, links) => new { approval, links })
            .SelectMany(x => x.links.DefaultIfEmpty(), (x, link) => new
            {
                SnapshotDate = currentMonthStart,
                Category = ApprovalSnapshotCategory.ProductGroup,
                ApprovalTypeId = x.approval.ApprovalTypeId,
                GroupId = link?.ProductGroupId,
                GroupName = link?.GroupName ?? MissingProductGroupName,
                ApprovalId = x.approval.Id
            })
            .GroupBy(x => new { x.ApprovalTypeId, x.GroupId, x.GroupName })
            .Select(group => new GroupCountRow(
                group.First().SnapshotDate,
                group.First().Category,
                group.Key.ApprovalTypeId,
                group.Key.GroupId,
                group.Key.GroupName,
                group.Select(item => item.ApprovalId).Distinct().Count()))
            .ToList();

        // The same steps repeated for Cpr approvals, using CPR group links and the CPR placeholder
        // name.
        var cprApprovals = await _context.Set<ProductApproval>()
            .AsNoTracking()
            .Where(approval => approval.ApprovalTypeId == ApprovalTypeId.Cpr)
            .Where(approval => approval.ApprovalStatusId == ValidApprovalStatusId)
            .Where(approval => approval.IssuedDate != null)
            .Where(approval => approval.IssuedDate <= now)
            .ToListAsync(cancellationToken);
        var cprApprovalIds = cprApprovals
            .Select(approval => approval.Id)
            .Distinct()
            .ToList();
        var cprGroupLinks = await _context.ProductApprovalCprGroups
            .AsNoTracking()
            .Where(link => cprApprovalIds.Contains(link.ProductApprovalId))
            .ToListAsync(cancellationToken);
        var cprGroupLinkRows = cprGroupLinks
            .Join(_context.CprGroups.AsNoTracking(), link => link.CprGroupId, cprGroup => cprGroup.Id, (link, cprGroup) => new
            {
                link.ProductApprovalId,
                link.CprGroupId,
                GroupName = cprGroup == null ? MissingCprGroupName : cprGroup.Name
            })
            .ToList();
        // Groups Cpr approvals by type, CPR group id and name, counting distinct approval ids the
        // same way as the product groups above.
        var cprGroupCounts = cprApprovals
            .GroupJoin(
                cprGroupLinkRows,
                approval => approval.Id,
                link => link.ProductApprovalId,
                (approval, links) => new { approval, links })
            .SelectMany(x => x.links.DefaultIfEmpty(), (x, link) => new
            {
                SnapshotDate = currentMonthStart,
                Category = ApprovalSnapshotCategory.CprGroup,
                ApprovalTypeId = x.approval.ApprovalTypeId,
                GroupId = link?.CprGroupId,
                GroupName = link?.GroupName ?? MissingCprGroupName,
                ApprovalId = x.approval.Id
            })
            .GroupBy(x => new { x.ApprovalTypeId, x.GroupId, x.GroupName })
            .Select(group => new GroupCountRow(
                group.First().SnapshotDate,
                group.First().Category,
                group.Key.ApprovalTypeId,
                group.Key.GroupId,
                group.Key.GroupName,
                group.Select(item => item.ApprovalId).Distinct().Count()))
            .ToList();

        // Product group rows come first, followed by CPR group rows.
        return productGroupCounts.Concat(cprGroupCounts).ToList();
    }

    /// <summary>
    /// Looks up the product groups linked to the given live approvals and counts approvals per
    /// group; an empty input returns an empty list without querying.
    /// </summary>
    private async Task<List<GroupCountRow>> BuildLiveProductGroupRowsAsync(
        DateTime snapshotDate,
        List<LiveApprovalRow> approvals,
        CancellationToken cancellationToken)
    {
        if (approvals.Count == 0)
        {
            return [];
        }

        var approvalIds = approvals
            .Select(approval => approval.ApprovalId)
            .Distinct()
            .ToList();
        // The left join into productGroupJoin keeps a link even when its product group row is
        // absent, in which case the placeholder name is used.
        var links = await (
                from link in _context.ProductApprovalProductGroups.AsNoTracking()
                where approvalIds.Contains(link.ProductApprovalId)
                join productGroup in _context.ProductGroups.AsNoTracking()
                    on link.ProductGroupId equals productGroup.Id into productGroupJoin
                from productGroup in productGroupJoin.DefaultIfEmpty()
                select new GroupLinkRow(
                    link.ProductApprovalId,
                    link.ProductGroupId,
                    productGroup == null ? MissingProductGroupName : productGroup.Name))
            .ToListAsync(cancellationToken);

        // The counting itself happens in memory, where links without a name also fall back to the
        // placeholder.
        return BuildGroupCountRowsFromLinks(approvals, links, ApprovalSnapshotCategory.ProductGroup, snapshotDate, MissingProductGroupName);
    }

    /// <summary>
    /// Same as the product-group version, but reads CPR group links and names for Cpr approvals.
    /// </summary>
    private async Task<List<GroupCountRow>> BuildLiveCprGroupRowsAsync(
        DateTime snapshotDate,
        List<LiveApprovalRow> approvals,
        CancellationToken cancellationToken)
    {
        if (approvals.Count == 0)
        {
            return [];
        }

        var approvalIds = approvals
            .Select(approval => approval.ApprovalId)
            .Distinct()
            .ToList();
        // Left join as above; a link to an absent CPR group keeps its id and takes the CPR
        // placeholder name.
        var links = await (
                from link in _context.ProductApprovalCprGroups.AsNoTracking()
                where approvalIds.Contains(link.ProductApprovalId)
                join cprGroup in _context.CprGroups.AsNoTracking()
                    on link.CprGroupId equals cprGroup.Id into cprGroupJoin
                from cprGroup in cprGroupJoin.DefaultIfEmpty()
                select new GroupLinkRow(
                    link.ProductApprovalId,
                    link.CprGroupId,
                    cprGroup == null ? MissingCprGroupName : cprGroup.Name))
            .ToListAsync(cancellationToken);

        // The counting is shared with the product-group path; only the category and the
        // placeholder name differ.
        return BuildGroupCountRowsFromLinks(approvals, links, ApprovalSnapshotCategory.CprGroup, snapshotDate, MissingCprGroupName);
    }

    /// <summary>
    /// Turns approvals and their group links into one row per type, group id and group name, whose
    /// Count is the number of distinct approvals in it.
    /// </summary>
    private static List<GroupCountRow> BuildGroupCountRowsFromLinks(
        List<LiveApprovalRow> approvals,
        List<GroupLinkRow> links,
        ApprovalSnapshotCategory category,
        DateTime snapshotDate,
        string defaultGroupName)
    {
        // Indexes the links by approval so each approval's groups are found in one lookup.
        var linksByApprovalId = links
            .GroupBy(link => link.ProductApprovalId)
            .ToDictionary(group => group.Key, group => group.ToList());
        // A HashSet of approval ids per key ensures that an approval appearing twice in the input,
        // or linked twice to the same group, is counted once.
        var groupedCounts = new Dictionary<(ApprovalTypeId ApprovalTypeId, int? GroupId, string GroupName), HashSet<int>>();

        foreach (var approval in approvals)
        {
            // An approval with no links is counted under a null group id with the default name.
            if (!linksByApprovalId.TryGetValue(approval.ApprovalId, out var approvalLinks) || approvalLinks.Count == 0)
            {
                AddGroupCount(groupedCounts, approval.ApprovalTypeId, approval.ApprovalId, null, defaultGroupName);
                continue;
            }

            foreach (var link in approvalLinks)
            {
                // An approval with several links is counted in each of its groups, so the group
                // totals can add up to more than the number of approvals.
                AddGroupCount(groupedCounts, approval.ApprovalTypeId, approval.ApprovalId, link.GroupId, string.IsNullOrWhiteSpace(link.GroupName) ? defaultGroupName : link.GroupName);
            }
        }

        // Every row carries the same snapshot date and category.
        return groupedCounts
            .Select(group => new GroupCountRow(snapshotDate, category, group.Key.ApprovalTypeId, group.Key.GroupId, group.Key.GroupName, group.Value.Count))
            .ToList();
    }

    /// <summary>
    /// Records an approval id under the given type, group id and group name, creating the id set on
    /// the key's first use.
    /// </summary>
    private static void AddGroupCount(
        Dictionary<(ApprovalTypeId ApprovalTypeId, int? GroupId, string GroupName), HashSet<int>> groupedCounts,
        ApprovalTypeId approvalTypeId,
        int approvalId,
        int? groupId,
        string groupName)
    {
        var key = (approvalTypeId, groupId, groupName);
        if (!groupedCounts.TryGetValue(key, out var approvalIds))
        {
            approvalIds = [];
            groupedCounts[key] = approvalIds;
        }

        // HashSet.Add ignores an id that is already present.
        approvalIds.Add(approvalId);
    }

    /// <summary>
    /// Builds the merge key for group series, for example "category:type:42", or
    /// "category:type:none" when GroupId is null.
    /// </summary>
    private static string GetGroupSeriesKey(GroupCountRow row)
    {
        // Invariant culture keeps the number format stable, so the same group always produces the
        // same key.
        var groupKey = row.GroupId?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "none";
        return $"{(int)row.Category}:{(int)row.ApprovalTypeId}:{groupKey}";
    }

    /// <summary>
    /// Returns the enum member name as the label for the two known categories and "Unknown" for any
    /// other value.
    /// </summary>
    private static string GetGroupCategoryLabel(ApprovalSnapshotCategory category)
    {
        return category switch
        {
            ApprovalSnapshotCategory.ProductGroup => nameof(ApprovalSnapshotCategory.ProductGroup),
            ApprovalSnapshotCategory.CprGroup => nameof(ApprovalSnapshotCategory.CprGroup),
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Reads the id and type of valid approvals of one discriminator issued up to liveCutoff, using
    /// ADO.NET on the context's own connection.
    /// </summary>
    private async Task<List<LiveApprovalRow>> GetLiveApprovalsFromSqlAsync(
        string discriminator,
        DateTime liveCutoff,
        IReadOnlyCollection<ApprovalTypeId>? approvalTypeIds,
        CancellationToken cancellationToken,
        ApprovalTypeId? overrideTypeId = null)
    {
        // A null approvalTypeIds means no type filter; duplicates are removed so each type gets a
        // single parameter.
        var distinctTypeIds = approvalTypeIds?.Distinct().ToList() ?? [];
        var hasTypeFilter = distinctTypeIds.Count > 0;
        // A non-null but empty type list matches nothing, so it returns without touching the
        // database.
        if (approvalTypeIds is not null && !hasTypeFilter)
        {
            return [];
        }

        // Parameter names are numbered by position; two types produce "@typeId0, @typeId1" in the
        // IN clause.
        var typeParameters = distinctTypeIds
            .Select((_, index) => $"@typeId{index}")
            .ToArray();
        // The connection is opened here only if it was closed, and only then closed again in
        // finally, so a connection already opened by the caller stays open.
        var connection = _context.Database.GetDbConnection();
        var shouldCloseConnection = connection.State != ConnectionState.Open;
        if (shouldCloseConnection)
        {
            await connection.OpenAsync(cancellationToken);
        }

        try
        {
            await using var command = connection.CreateCommand();
            // Joining the context's current transaction lets the command run on a connection that
            // has an active transaction.
            if (_context.Database.CurrentTransaction is not null)
            {
                command.Transaction = _context.Database.CurrentTransaction.GetDbTransaction();
            }

            // TRY_CONVERT returns NULL for an IssuedDate that cannot be read as datetime2, and a
            // NULL fails the cutoff comparison, so such approvals and those without an issue date
            // are left out. Only the IN list is built into the SQL text, and it contains parameter
            // names only.
            command.CommandText = $@"
SELECT a.[Id], a.[ApprovalTypeId]
FROM [Approvals] a
CROSS APPLY (SELECT TRY_CONVERT(datetime2, a.[IssuedDate]) AS [IssuedDateValue]) issued
WHERE a.[Discriminator] = @discriminator
  AND a.[ApprovalStatusId] = @statusId
  {(hasTypeFilter ? $"AND a.[ApprovalTypeId] IN ({string.Join(", ", typeParameters)})" : string.Empty)}
  AND issued.[IssuedDateValue] <= @liveCutoff";

            // All values, including each type id, are passed as parameters rather than placed in
            // the SQL text.
            AddDbParameter(command, "@discriminator", discriminator);
            AddDbParameter(command, "@statusId", ValidApprovalStatusId);
            AddDbParameter(command, "@liveCutoff", liveCutoff);
            // Type ids are sent as their underlying int values, matching the parameter names built
            // above.
            for (var i = 0; i < distinctTypeIds.Count; i++)
            {
                AddDbParameter(command, typeParameters[i], (int)distinctTypeIds[i]);
            }

            var rows = new List<LiveApprovalRow>();
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                // When overrideTypeId is given, every row is reported with that type instead of
                // its stored ApprovalTypeId.
                var approvalTypeId = overrideTypeId ?? (ApprovalTypeId)reader.GetInt32(1);
                rows.Add(new LiveApprovalRow(reader.GetInt32(0), approvalTypeId));
            }

            return rows;
        }
        finally
        {
            // Closing in finally returns the connection to its prior state even when the query
            // throws or is cancelled.
            if (shouldCloseConnection)
            {
                await connection.CloseAsync();
            }
        }
    }

    /// <summary>
    /// Creates a provider-specific parameter and lets the provider infer its database type from the
    /// CLR value.
    /// </summary>
    private static void AddDbParameter(System.Data.Common.DbCommand command, string parameterName, object value)
    {
        var parameter = command.CreateParameter();
        parameter.ParameterName = parameterName;
        parameter.Value = value;
        command.Parameters.Add(parameter);
    }

    /// <summary>
    /// Returns the years that have compact snapshots, or legacy snapshot years if there are no
    /// compact ones, with the current year always included.
    /// </summary>
    private async Task<List<int>> GetAvailableSnapshotYearsAsync(int currentYear, CancellationToken cancellationToken)
    {
        // Legacy years are consulted only when compact snapshots report no years at all.
        var years = await _snapshotQuery.GetCompactAvailableYearsAsync(cancellationToken);
        if (years.Count == 0)
        {
            years = await _snapshotQuery.GetAvailableYearsAsync(cancellationToken);
        }

        // The sort runs only after adding the current year, so the order of the snapshot lists is
        // otherwise kept as returned.
        if (!years.Contains(currentYear))
        {
            years.Add(currentYear);
            years.Sort();
        }

        return years;
    }

    /// <summary>
    /// Returns the year of the earliest compact snapshot, or of the earliest legacy snapshot if
    /// there is no compact snapshot, or null when neither exists.
    /// </summary>
    private async Task<int?> GetSnapshotStartYearAsync(CancellationToken cancellationToken)
    {
        var compactEarliest = await _snapshotQuery.GetEarliestCompactSnapshotDateAsync(cancellationToken);
        if (compactEarliest.HasValue)
        {
            return compactEarliest.Value.Year;
        }

        var legacyEarliest = await _snapshotQuery.GetEarliestSnapshotDateAsync(cancellationToken);
        return legacyEarliest?.Year;
    }

    /// <summary>
    /// Builds one series for each dashboard type, in array order, with one count per period month;
    /// the response therefore always holds four type series, even if all counts are 0.
    /// </summary>
    private async Task<List<ApprovalTypePerYearData>> BuildApprovalTypeSeriesAsync(
        List<DateTime> periodMonthStarts,
        DateTime now,
        Dictionary<ApprovalTypeId, ApprovalTypeMeta> typeMetadata,
        CancellationToken cancellationToken)
    {
        // Past months are all requested from both snapshot stores; the choice between them is made
        // per month and type in the loop below.
        var currentMonthStart = new DateTime(now.Year, now.Month, 1);
        var historicalMonthStarts = periodMonthStarts
            .Where(monthStart => monthStart != currentMonthStart)
            .Distinct()
            .ToList();
        // Unlike the group path, both compact and legacy counts are fetched for every past month.
        var snapshotCounts = await GetTypeCountsFromCompactSnapshotsAsync(historicalMonthStarts, cancellationToken);
        var legacyCounts = await GetTypeCountsFromLegacySnapshotsAsync(historicalMonthStarts, cancellationToken);
        // Live counts are fetched only when the current month is among the requested periods.
        var liveCounts = periodMonthStarts.Contains(currentMonthStart)
            ? await GetLiveTypeCountsAsync(now, cancellationToken)
            : new Dictionary<ApprovalTypeId, int>();

        var dashboardSeries = new List<ApprovalTypePerYearData>();
        // The metadata lookup below throws if a dashboard type has no ApprovalType row.
        foreach (var typeId in DashboardApprovalTypeIds)
        {
            var series = new int[periodMonthStarts.Count];
            for (var i = 0; i < periodMonthStarts.Count; i++)
            {
                var monthStart = periodMonthStarts[i];
                // The current month always takes the live count and ignores any snapshot for it.
                if (monthStart == currentMonthStart)
                {
                    series[i] = liveCounts.TryGetValue(typeId, out var liveCount) ? liveCount : 0;
                    continue;
                }

                // For a past month, a compact count for that month and type takes precedence over
                // the legacy count; with neither, the value is 0.
                if (snapshotCounts.TryGetValue((monthStart, typeId), out var snapshotCount))
                {
                    series[i] = snapshotCount;
                    continue;
                }

                series[i] = legacyCounts.TryGetValue((monthStart, typeId), out var legacyCount) ? legacyCount : 0;
            }

            var meta = typeMetadata[typeId];
            dashboardSeries.Add(new ApprovalTypePerYearData
            {
                ApprovalType = meta.Code,
                ApprovalTypeName = meta.Name,
                Counts = series
            });
        }

        return dashboardSeries;
    }

    /// <summary>
    /// Maps compact type counts to (month, type) keys; ToDictionary throws if the store returns two
    /// rows with the same month and type.
    /// </summary>
    private async Task<Dictionary<(DateTime MonthStart, ApprovalTypeId ApprovalTypeId), int>> GetTypeCountsFromCompactSnapshotsAsync(
        List<DateTime> monthStarts,
        CancellationToken cancellationToken)
    {
        var rows = await _snapshotQuery.GetCompactTypeCountsAsync(monthStarts, [.. DashboardApprovalTypeIds], cancellationToken);

        return rows.ToDictionary(
            row => (row.SnapshotDate, row.ApprovalTypeId),
            row => row.Count);
    }

    /// <summary>
    /// Same mapping for legacy type counts, with the same requirement of one row per month and
    /// type.
    /// </summary>
    private async Task<Dictionary<(DateTime MonthStart, ApprovalTypeId ApprovalTypeId), int>> GetTypeCountsFromLegacySnapshotsAsync(
        List<DateTime> monthStarts,
        CancellationToken cancellationToken)
    {
        var rows = await _snapshotQuery.GetLegacyTypeCountsAsync(monthStarts, [.. DashboardApprovalTypeIds], cancellationToken);

        return rows.ToDictionary(
            row => (row.SnapshotDate, row.ApprovalTypeId),
            row => row.Count);
    }

    /// <summary>
    /// Counts distinct valid approvals issued up to now for each dashboard type, with a zero entry
    /// for every type that has none.
    /// </summary>
    private async Task<Dictionary<ApprovalTypeId, int>> GetLiveTypeCountsAsync(DateTime now, CancellationToken cancellationToken)
    {
        if (!_context.Database.IsRelational())
        {
            return await GetLiveTypeCountsFromEfAsync(now, cancellationToken);
        }

        // Product approvals are filtered to the three product-side types.
        var productApprovals = await GetLiveApprovalsFromSqlAsync(
            ProductApprovalDiscriminator,
            now,
            [ApprovalTypeId.TechnicalApproval, ApprovalTypeId.ProductCertificate, ApprovalTypeId.Cpr],
            cancellationToken);
        // Person approvals are read with no type filter, and each one is reported as
        // PersonCertification through the override.
        var personApprovals = await GetLiveApprovalsFromSqlAsync(
            PersonApprovalDiscriminator,
            now,
            null,
            cancellationToken,
            ApprovalTypeId.PersonCertification);

        // Counts distinct approval ids per type, so a duplicated row is not counted twice.
        var counts = productApprovals
            .GroupBy(item => item.ApprovalTypeId)
            .ToDictionary(group => group.Key, group => group.Select(item => item.ApprovalId).Distinct().Count());
        // The person count is assigned separately and replaces any entry for this type from the
        // product grouping.
        counts[ApprovalTypeId.PersonCertification] = personApprovals
            .Select(item => item.ApprovalId)
            .Distinct()
            .Count();

        // Zero-filling ensures that callers can read every dashboard type without a missing key.
        foreach (var approvalTypeId in DashboardApprovalTypeIds)
        {
            if (!counts.ContainsKey(approvalTypeId))
            {
                counts[approvalTypeId] = 0;
            }
        }

        return counts;
    }

    /// <summary>
    /// LINQ variant of the live type count, used on non-relational providers; it applies the same
    /// status and issued-date rules through EF instead of SQL.
    /// </summary>
    private async Task<Dictionary<ApprovalTypeId, int>> GetLiveTypeCountsFromEfAsync(DateTime now, CancellationToken cancellationToken)
    {
        // The grouping and distinct count are part of the query, so only one row per type comes
        // back.
        var productApprovalCounts = await _context.Set<ProductApproval>()
            .AsNoTracking()
            .Where(approval => DashboardApprovalTypeIds.Contains(approval.ApprovalTypeId))
            .Where(approval => approval.ApprovalStatusId == ValidApprovalStatusId)
            .Where(approval => approval.IssuedDate != null)
            .Where(approval => approval.IssuedDate <= now)
            .GroupBy(approval => approval.ApprovalTypeId)
            .Select(group => new
            {
                TypeId = group.Key,
                Count = group.Select(approval => approval.Id).Distinct().Count()
            })
            .ToListAsync(cancellationToken);

        // Unlike the SQL path, person approvals are restricted to the PersonCertification type
        // here.
        var personCertificationCounts = await _context.Set<PersonApproval>()
            .AsNoTracking()
            .Where(approval => approval.ApprovalTypeId == ApprovalTypeId.PersonCertification)
            .Where(approval => approval.ApprovalStatusId == ValidApprovalStatusId)
            .Where(approval => approval.IssuedDate != null)
            .Where(approval => approval.IssuedDate <= now)
            .Select(approval => approval.Id)
            .Distinct()
            .ToListAsync(cancellationToken);

        var counts = productApprovalCounts.ToDictionary(item => item.TypeId, item => item.Count);
        // Assigned after the product counts, so it replaces any PersonCertification entry from the
        // product query.
        counts[ApprovalTypeId.PersonCertification] = personCertificationCounts.Count;

        foreach (var approvalTypeId in DashboardApprovalTypeIds)
        {
            if (!counts.ContainsKey(approvalTypeId))
            {
                counts[approvalTypeId] = 0;
            }
        }

        return counts;
    }

    /// <summary>
    /// Loads the code and name of every approval type into a lookup keyed by type id; every later
    /// indexer on it throws for a type that has no row.
    /// </summary>
    private async Task<Dictionary<ApprovalTypeId, ApprovalTypeMeta>> GetApprovalTypeMetadataAsync(CancellationToken cancellationToken)
    {
        var rows = await _context.Set<ApprovalType>()
            .AsNoTracking()
            .Select(type => new
            {
                Id = type.Id,
                type.Code,
                type.Name
            })
            .ToListAsync(cancellationToken);

        // The stored codes and names pass through normalization, which replaces some of them with
        // fixed labels.
        return rows.ToDictionary(
            row => row.Id,
            row => new ApprovalTypeMeta(
                NormalizeApprovalTypeCode(row.Id, row.Code),
                NormalizeApprovalTypeName(row.Id, row.Name)));
    }

    private static ApprovalTypeMeta GetDefaultApprovalTypeMeta(ApprovalTypeId typeId)
    {
        return typeId switch
        {
            ApprovalTypeId.TechnicalApproval => new ApprovalTypeMeta("TG", "Teknisk Godkjenning"),
            ApprovalTypeId.ProductCertificate => new ApprovalTypeMeta("PS", "Produktsertifikat"),
            ApprovalTypeId.Cpr => new ApprovalTypeMeta("CPR", "CPR"),
            ApprovalTypeId.PersonCertification => new ApprovalTypeMeta("Person", "Personsertifisering"),
            _ => new ApprovalTypeMeta(typeId.ToString(), typeId.ToString())
        };
    }

    /// <summary>
    /// Cpr always gets the code "CPR"; every other type keeps its stored code.
    /// </summary>
    private static string NormalizeApprovalTypeCode(ApprovalTypeId typeId, string code)
    {
        return typeId switch
        {
            ApprovalTypeId.Cpr => "CPR",
            _ => code
        };
    }

    /// <summary>
    /// PersonCertification and Cpr get fixed display names; every other type keeps its stored name.
    /// </summary>
    private static string NormalizeApprovalTypeName(ApprovalTypeId typeId, string name)
    {
        return typeId switch
        {
            ApprovalTypeId.PersonCertification => "Personsertifisering",
            ApprovalTypeId.Cpr => "CPR",
            _ => name
        };
    }

    /// <summary>
    /// Display code and name for one approval type, as put into every series.
    /// </summary>
    private sealed record ApprovalTypeMeta(string Code, string Name);

    /// <summary>
    /// One count of approvals for a category, type, group and month, in the common shape used by
    /// compact, legacy and live rows; a null GroupId means approvals without a group.
    /// </summary>
    private sealed record GroupCountRow(
        DateTime SnapshotDate,
        ApprovalSnapshotCategory Category,
        ApprovalTypeId ApprovalTypeId,
        int? GroupId,
        string GroupName,
        int Count);

    /// <summary>
    /// One approval read for the live count, with its type possibly replaced by the override.
    /// </summary>
    private sealed record LiveApprovalRow(
        int ApprovalId,
        ApprovalTypeId ApprovalTypeId);

    /// <summary>
    /// A link from a product approval to a product group or CPR group, with the resolved or
    /// placeholder group name.
    /// </summary>
    private sealed record GroupLinkRow(
        int ProductApprovalId,
        int GroupId,
        string GroupName);
}
