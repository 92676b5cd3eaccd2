/*
 * Reads control-fee data for the application layer from the CertContext database context and maps
 * it to DTOs. The approval-fee list and the projects list are read without change tracking and
 * handed to ControlFeeMapper and ProjectMapper. The aggregate loads only projects that have a
 * control fee and derives the average, median, project count and distinct manager count in memory.
 * The private Median helper serves only that aggregate.
 */
using BririNia.Application.Features.ControlFees;
using BririNia.Application.Features.Projects;
using BririNia.Domain.Model;
using BririNia.Persistence.Features.Projects;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ControlFees;

public sealed class ControlFeeQuery(CertContext dbContext) : IControlFeeQuery
{
    public async Task<List<ApprovalFeeDto>> GetApprovalFeesAsync(CancellationToken cancellationToken)
    {
        List<ApprovalFee> approvalFees = await dbContext.ApprovalFees
            .AsNoTracking()
            .Include(x => x.ApprovalType)
            .ToListAsync(cancellationToken);

        return ControlFeeMapper.ToApprovalFeeDtos(approvalFees);
    }

    public async Task<ControlFeeAggregateDto> GetControlFeeAggregateAsync(CancellationToken cancellationToken)
    {
        // Only projects with a control fee are loaded. This query has no AsNoTracking, so the
        // loaded projects are tracked.
        List<Project> projects = await dbContext.Projects
            .Where(project => project.ControlFee != null)
            .ToListAsync(cancellationToken);

        return new ControlFeeAggregateDto
        {
            ControlFeeAverage = Math.Round(
                projects.Average(project => project.ControlFee) ?? 0,
                MidpointRounding.AwayFromZero),
            ControlFeeMedian = Math.Round(
                Median(projects.Select(project => project.ControlFee ?? 0)),
                MidpointRounding.AwayFromZero),
            Projects = projects.Count,
            ProjectManagers = projects
                .Select(project => project.ProjectManagerId)
                .Where(projectManagerId => projectManagerId != null)
                .Distinct()
                .Count()
        };
    }

    public async Task<List<ProjectDto>> GetProjectsWithControlFeesAsync(CancellationToken cancellationToken)
    {
        List<Project> projects = await dbContext.Projects
            .Include(project => project.ProjectManager)
            .Where(project => project.ControlFee.HasValue)
            .OrderBy(project => project.Number)
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        // The historical fees are fetched in a second query restricted to these project ids
        // through Contains.
        List<int> projectIds = projects
            .Select(project => project.Id)
            .ToList();

        List<HistoricalControlFee> historicalControlFees = await dbContext.Set<HistoricalControlFee>()
            .AsNoTracking()
            .Where(fee => projectIds.Contains(fee.ProjectId))
            .ToListAsync(cancellationToken);

        // The lookup is keyed by project id. A project with no historical fees has no entry,
        // rather than an empty list.
        Dictionary<int, List<HistoricalControlFee>> historicalControlFeeLookup = historicalControlFees
            .GroupBy(fee => fee.ProjectId)
            .ToDictionary(group => group.Key, group => group.ToList());

        return ProjectMapper.ToProjectDtos(projects, historicalControlFeeLookup);
    }

    /// <summary>
    /// Sorts a copy of the values and returns 0 for an empty input.
    /// </summary>
    private static decimal Median(IEnumerable<int> source)
    {
        int[] values = source.ToArray();
        Array.Sort(values);

        if (values.Length == 0)
        {
            return 0;
        }

        // With an even count the two middle values are averaged: [1,3,8,10] gives (3+8)/2 = 5.5.
        if (values.Length % 2 == 0)
        {
            return (decimal)(values[(values.Length / 2) - 1] + values[values.Length / 2]) / 2;
        }

        // With an odd count the middle element is returned: [2,5,9] gives 5.
        return values[values.Length / 2];
    }
}
