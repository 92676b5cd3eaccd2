/*
 * Loads one project's detail DTO by id; the result may be null.
 */
namespace BririNia.Application.Features.Projects;

public interface IProjectDetailsQuery
{
    Task<ProjectDto?> GetProjectAsync(int id, CancellationToken cancellationToken);
}
