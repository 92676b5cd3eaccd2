/*
 * Loads one project with its project manager and, if found, its historical control fees without
 * change tracking, then maps both into a project DTO.
 */
using BririNia.Application.Features.Projects;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Projects;

public sealed class ProjectDetailsQuery(CertContext dbContext) : IProjectDetailsQuery
{
    public async Task<ProjectDto?> GetProjectAsync(int id, CancellationToken cancellationToken)
    {
        // Throws if several projects share the id; none yields null.
        var project = await dbContext.Projects
            .Include(value => value.ProjectManager)
            .SingleOrDefaultAsync(value => value.Id == id, cancellationToken);

        if (project is null)
        {
            return null;
        }

        // Queried only once the project exists, so an unknown id costs one round trip.
        var controlFees = await dbContext.Set<HistoricalControlFee>()
            .AsNoTracking()
            .Where(fee => fee.ProjectId == id)
            .ToListAsync(cancellationToken);

        return ProjectMapper.ToProjectDto(project, controlFees);
    }
}
