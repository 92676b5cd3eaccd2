/*
 * Reads counts and date ranges from approval snapshots. Two forms appear, compact and legacy, each
 * with its own earliest date, available years, and type and group counts. Single counts cover a
 * year, one month or a month range of one year, optionally narrowed to a type. The batch methods
 * take lists of months and types and answer every combination in one call.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ApprovalSnapshots;

public interface IApprovalSnapshotQuery
{
    Task<int> GetSnapshotCountAsync(int year, ApprovalTypeId? approvalTypeId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Counts one approval type over the months from startMonth to endMonth of a single year.
    /// </summary>
    Task<int> GetSnapshotCountForMonthsAsync(int year, ApprovalTypeId approvalTypeId, int startMonth, int endMonth, CancellationToken cancellationToken = default);

    /// <summary>
    /// Nullable, so a store without snapshots can be reported.
    /// </summary>
    Task<DateTime?> GetLatestSnapshotDateAsync(CancellationToken cancellationToken = default);

    Task<DateTime?> GetEarliestSnapshotDateAsync(CancellationToken cancellationToken = default);

    Task<DateTime?> GetEarliestCompactSnapshotDateAsync(CancellationToken cancellationToken = default);

    Task<int> GetSnapshotCountForMonthAsync(int year, int month, ApprovalTypeId approvalTypeId, CancellationToken cancellationToken = default);

    Task<List<int>> GetAvailableYearsAsync(CancellationToken cancellationToken = default);

    Task<List<int>> GetCompactAvailableYearsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Keys each count by year, month and type, so a caller can look up any pair of a requested
    /// month and type.
    /// </summary>
    Task<Dictionary<(int Year, int Month, ApprovalTypeId TypeId), int>> GetSnapshotCountsForMonthsAsync(
        List<(int Year, int Month)> monthDates,
        List<ApprovalTypeId> approvalTypeIds,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Compact and legacy variants share one signature and row type, so their results can be
    /// handled alike.
    /// </summary>
    Task<List<ApprovalSnapshotTypeCount>> GetCompactTypeCountsAsync(
        List<DateTime> snapshotMonths,
        List<ApprovalTypeId> approvalTypeIds,
        CancellationToken cancellationToken = default);

    Task<List<ApprovalSnapshotTypeCount>> GetLegacyTypeCountsAsync(
        List<DateTime> snapshotMonths,
        List<ApprovalTypeId> approvalTypeIds,
        CancellationToken cancellationToken = default);

    Task<List<ApprovalSnapshotGroupCount>> GetCompactGroupCountsAsync(
        List<DateTime> snapshotMonths,
        CancellationToken cancellationToken = default);

    Task<List<ApprovalSnapshotGroupCount>> GetLegacyGroupCountsAsync(
        List<DateTime> snapshotMonths,
        CancellationToken cancellationToken = default);
}
