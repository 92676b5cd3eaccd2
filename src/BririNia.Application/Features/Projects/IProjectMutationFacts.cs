/*
 * Project checks: whether a number is taken, optionally ignoring one project id, a manager's
 * former-employee flag, and whether a project can be deleted.
 */
namespace BririNia.Application.Features.Projects;

public interface IProjectMutationFacts
{
    Task<bool> ProjectNumberExistsAsync(string number, int? excludedProjectId, CancellationToken cancellationToken);
    Task<ProjectManagerFact?> GetProjectManagerAsync(int projectManagerId, CancellationToken cancellationToken);
    Task<bool> CanDeleteProjectAsync(int projectId, CancellationToken cancellationToken);
}
