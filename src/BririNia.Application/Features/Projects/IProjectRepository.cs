/*
 * Project writes: each getter loads the entity that its matching update or delete call then takes,
 * while creation needs only the DTO; create and update return a project DTO.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.Projects;

public interface IProjectRepository
{
    Task<Project?> GetProjectForUpdateAsync(int id, CancellationToken cancellationToken);
    Task<Project?> GetProjectForDeleteAsync(int id, CancellationToken cancellationToken);
    Task<ProjectDto> CreateProjectAsync(ProjectCreateDto projectDto, CancellationToken cancellationToken);
    Task<ProjectDto> UpdateProjectAsync(Project project, ProjectUpdateDto projectDto, CancellationToken cancellationToken);
    Task DeleteProjectAsync(Project project, CancellationToken cancellationToken);
}
