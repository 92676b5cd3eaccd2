/*
 * Dashboard yearly approval counts chosen by a mode string, with optional start and end years, a
 * single year, and group series.
 */
namespace BririNia.Application.Features.Reports;

public interface IDashboardApprovalSeriesQuery
{
    Task<AllValidApprovalsPerYearResponse> GetAllValidApprovalsCountPerYear(
        string mode,
        CancellationToken cancellationToken,
        int? startYear = null,
        int? endYear = null,
        int? year = null,
        bool includeGroups = false);
}
