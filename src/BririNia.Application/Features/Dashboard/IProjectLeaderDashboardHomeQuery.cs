/*
 * Builds the project leader's home dashboard and, in a separate call, fetches the tasks for a set
 * of checklist ids, keyed by int so each revision row can look up its own.
 */
using BririNia.Application.Authentication;

namespace BririNia.Application.Features.Dashboard;

public interface IProjectLeaderDashboardHomeQuery
{
    Task<ProjectLeaderDashboardHomeData> GetProjectLeaderDashboardDataAsync(
        DateTime now,
        CurrentEmployeeContext userContext,
        CancellationToken cancellationToken);

    Task<Dictionary<int, List<RevisionChecklistTaskRow>>> GetRevisionChecklistTasksAsync(
        IReadOnlyCollection<int> revisionChecklistIds,
        CancellationToken cancellationToken);
}
