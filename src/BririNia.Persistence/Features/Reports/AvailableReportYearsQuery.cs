/*
 * Answers which report years are available by passing the current year and the approval snapshot
 * query to ReportAvailableYears.
 */
using BririNia.Application.Features.ApprovalSnapshots;
using BririNia.Application.Features.Reports;

namespace BririNia.Persistence.Features.Reports;

public sealed class AvailableReportYearsQuery(IApprovalSnapshotQuery snapshotQuery) : IAvailableReportYearsQuery
{
    public Task<List<int>> GetAvailableYearsAsync(int currentYear, CancellationToken cancellationToken) =>
        ReportAvailableYears.GetAsync(snapshotQuery, currentYear, cancellationToken);
}
