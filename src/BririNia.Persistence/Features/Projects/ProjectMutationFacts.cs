/*
 * Answers read-only checks against CertContext that project create, update and delete logic can
 * use before writing. Each method runs its own queries with the caller's cancellation token.
 * CanDeleteProjectAsync runs up to three queries in turn and stops at the first one that settles
 * the answer.
 */
using BririNia.Application.Features.Projects;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Projects;

public sealed class ProjectMutationFacts : IProjectMutationFacts
{
    private readonly CertContext _dbContext;

    public ProjectMutationFacts(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// With no excluded id, every project is checked. With an id, that project is ignored, so an
    /// update can keep its own number. For example, if "X" is used only by project 5 and 5 is
    /// excluded, the result is false.
    /// </summary>
    public async Task<bool> ProjectNumberExistsAsync(string number, int? excludedProjectId, CancellationToken cancellationToken)
    {
        return await _dbContext.Projects.AnyAsync(
            project => project.Number == number
                && (!excludedProjectId.HasValue || project.Id != excludedProjectId.Value),
            cancellationToken);
    }

    /// <summary>
    /// Returns null when no employee has the id. Only the FormerEmployee flag is projected.
    /// </summary>
    public async Task<ProjectManagerFact?> GetProjectManagerAsync(int projectManagerId, CancellationToken cancellationToken)
    {
        return await _dbContext.Employees
            .AsNoTracking()
            .Where(employee => employee.Id == projectManagerId)
            .Select(employee => new ProjectManagerFact(employee.FormerEmployee))
            .SingleOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Returns true only if the project exists and no Approval names it as its initial project and
    /// no ProductApproval names it as its control project.
    /// </summary>
    public async Task<bool> CanDeleteProjectAsync(int projectId, CancellationToken cancellationToken)
    {
        var projectExists = await _dbContext.Projects.AnyAsync(project => project.Id == projectId, cancellationToken);
        if (!projectExists)
        {
            return false;
        }

        var hasReferencingApprovals = await _dbContext.Approvals.AnyAsync(
            approval => approval.InitialProjectId == projectId,
            cancellationToken);
        if (hasReferencingApprovals)
        {
            return false;
        }

        var hasReferencingControlApprovals = await _dbContext.ProductApprovals.AnyAsync(
            approval => approval.ControlProjectId == projectId,
            cancellationToken);

        return !hasReferencingControlApprovals;
    }
}
