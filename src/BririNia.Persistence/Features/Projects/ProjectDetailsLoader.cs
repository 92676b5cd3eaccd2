/*
 * Loads one project with its project manager, then its historical control fees in a second query,
 * and maps both to a ProjectDto, or returns null when no project has the id.
 */
using BririNia.Application.Features.Projects;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Projects;

internal static class ProjectDetailsLoader {
    internal static async Task<ProjectDto?> LoadAsync(
        CertContext context,
        int id,
        CancellationToken cancellationToken) {
        // SingleOrDefaultAsync throws if more than one project matches the id. The fee query runs
        // only after a project is found.
        Project? project = await context.Projects
            .Include(value => value.ProjectManager)
            .SingleOrDefaultAsync(value => value.Id == id, cancellationToken);

        if (project is null) {
            return null;
        }

        List<HistoricalControlFee> historicalFees = await LoadHistoricalControlFeesAsync(
            context,
            id,
            cancellationToken);

        return ProjectMapper.ToProjectDto(project, historicalFees);
    }

    /// <summary>
    /// AsNoTracking keeps the fees out of the change tracker. A project with no fees gives an empty
    /// list.
    /// </summary>
    internal static Task<List<HistoricalControlFee>> LoadHistoricalControlFeesAsync(
        CertContext context,
        int projectId,
        CancellationToken cancellationToken) =>
        context.Set<HistoricalControlFee>()
            .AsNoTracking()
            .Where(fee => fee.ProjectId == projectId)
            .ToListAsync(cancellationToken);
}
