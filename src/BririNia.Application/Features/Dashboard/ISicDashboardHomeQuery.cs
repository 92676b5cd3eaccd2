/*
 * Builds the Sic home dashboard's counts and priority lists at a given time.
 */
namespace BririNia.Application.Features.Dashboard;

public interface ISicDashboardHomeQuery
{
    Task<SicDashboardHomeData> GetSicDashboardDataAsync(DateTime now, CancellationToken cancellationToken);
}
