/*
 * Merges compact and live snapshot years with the current year, deduplicated and ascending; for
 * example, {2021, 2022} and {2022} with 2024 give 2021, 2022, 2024.
 */
using BririNia.Application.Features.ApprovalSnapshots;

namespace BririNia.Persistence.Features.Reports;

internal static class ReportAvailableYears
{
    public static async Task<List<int>> GetAsync(
        IApprovalSnapshotQuery snapshotQuery,
        int currentYear,
        CancellationToken cancellationToken)
    {
        var compactYears = await snapshotQuery.GetCompactAvailableYearsAsync(cancellationToken);
        var liveYears = await snapshotQuery.GetAvailableYearsAsync(cancellationToken);
        return compactYears
            .Concat(liveYears)
            .Append(currentYear)
            .Distinct()
            .OrderBy(year => year)
            .ToList();
    }
}
