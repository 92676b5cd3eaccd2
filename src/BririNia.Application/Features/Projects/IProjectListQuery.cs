/*
 * Project list reads: an unpaged search by text and type number, a paged filtered page, and CSV
 * bytes for the same page parameters.
 */
namespace BririNia.Application.Features.Projects;

public interface IProjectListQuery
{
    Task<List<ProjectListDto>> GetProjectsAsync(string? search, int projectType, CancellationToken cancellationToken);
    Task<ProjectListPageResultDto> GetProjectsPageAsync(ProjectListPageParams parameters, CancellationToken cancellationToken = default);
    Task<byte[]> ExportProjectsCsvAsync(ProjectListPageParams parameters, CancellationToken cancellationToken = default);
}
