/*
 * Reads a project leader's revision list page and the project leaders under one head of research;
 * the caller supplies now rather than the query reading the clock.
 */
using BririNia.Application.Authentication;

namespace BririNia.Application.Features.Dashboard;

public interface IDashboardHomeQuery
{
    Task<ProjectLeaderRevisionListPageData> GetProjectLeaderRevisionListPageDataAsync(
        ProjectLeaderRevisionListPageParams parameters,
        DateTime now,
        CurrentEmployeeContext userContext,
        CancellationToken cancellationToken);

    Task<List<HeadOfResearchProjectLeaderRow>> GetHeadOfResearchProjectLeadersAsync(
        int headOfResearchId,
        CancellationToken cancellationToken);
}
