/*
 * Builds the head of research home dashboard for one employee at a given time.
 */
namespace BririNia.Application.Features.Dashboard;

public interface IHeadOfResearchDashboardHomeQuery
{
    Task<HeadOfResearchDashboardHomeData> GetHeadOfResearchDashboardDataAsync(
        DateTime now,
        int employeeId,
        CancellationToken cancellationToken);
}
