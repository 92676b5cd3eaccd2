/*
 * Lists the years a report can offer, given the current year.
 */
namespace BririNia.Application.Features.Reports;

public interface IAvailableReportYearsQuery
{
    Task<List<int>> GetAvailableYearsAsync(int currentYear, CancellationToken cancellationToken);
}
