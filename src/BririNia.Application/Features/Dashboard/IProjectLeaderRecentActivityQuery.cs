/*
 * Lists recent activity on approvals for the current employee, each row tagged with the employee's
 * role in it.
 */
using BririNia.Application.Authentication;

namespace BririNia.Application.Features.Dashboard;

public interface IProjectLeaderRecentActivityQuery
{
    Task<List<ProjectLeaderRecentActivityRow>> GetRecentActivityAsync(CurrentEmployeeContext userContext, CancellationToken cancellationToken);
}
