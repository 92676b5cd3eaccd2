/*
 * Gives one page of the current employee's revision list, filtered by assignment role and type
 * code, with counts per type.
 */
using BririNia.Application.Authentication;

namespace BririNia.Application.Features.Dashboard;

public interface IProjectLeaderRevisionListQuery
{
    Task<ProjectLeaderRevisionListPageData> GetProjectLeaderRevisionPageAsync(
        DateTime now,
        CurrentEmployeeContext userContext,
        ProjectLeaderRevisionListPageParams parameters,
        CancellationToken cancellationToken);
}
