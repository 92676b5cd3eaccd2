/*
 * Creates, updates and deletes Project rows through an EF Core context, mapping between entities
 * and DTOs. Update and delete act on an entity from the two fetch methods; these tracked instances
 * are what SaveChangesAsync writes. On update, a control fee that changes is archived as a history
 * row in the same save. A save that breaks the project-number unique constraint is logged and
 * rethrown as ProjectNumberConflictException.
 */
using BririNia.Application.Features.ControlFees;
using BririNia.Application.Features.Projects;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BririNia.Persistence.Features.Projects;

public sealed partial class ProjectRepository : IProjectRepository
{
    private readonly CertContext _dbContext;
    private readonly ILogger<ProjectRepository> _logger;
    private readonly TimeProvider _timeProvider;

    public ProjectRepository(CertContext dbContext, ILogger<ProjectRepository> logger, TimeProvider? timeProvider = null)
    {
        _dbContext = dbContext;
        _logger = logger;
        // With no TimeProvider given, the system clock is used; a fake provider fixes the
        // ValidToDate stamped on archived fees.
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    /// The result is tracked, so UpdateProjectAsync only has to set properties and save. The
    /// manager navigation comes along with it.
    /// </summary>
    public Task<Project?> GetProjectForUpdateAsync(int id, CancellationToken cancellationToken)
    {
        return _dbContext.Projects
            .Include(project => project.ProjectManager)
            .SingleOrDefaultAsync(project => project.Id == id, cancellationToken);
    }

    public async Task<Project?> GetProjectForDeleteAsync(int id, CancellationToken cancellationToken)
    {
        // FindAsync returns an instance the context already tracks without a query, and loads no
        // navigations.
        return await _dbContext.Projects.FindAsync(new object[] { id }, cancellationToken);
    }

    public async Task<ProjectDto> CreateProjectAsync(ProjectCreateDto projectDto, CancellationToken cancellationToken)
    {
        var project = ProjectMapper.ToProject(projectDto);

        _dbContext.Projects.Add(project);
        try
        {
            await _dbContext.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException ex) when (IsProjectNumberUniqueConstraint(ex))
        {
            LogCouldNotCreateProjectDuplicateNumber(_logger, ex);
            throw new ProjectNumberConflictException(ex);
        }

        // Id is read after the save, once EF has filled in the database-generated key.
        LogCreatedProject(_logger, project.Id, project.ProjectManagerId);

        return ProjectMapper.ToProjectDto(project);
    }

    public async Task<ProjectDto> UpdateProjectAsync(Project project, ProjectUpdateDto projectDto, CancellationToken cancellationToken)
    {
        // Examples: fee 100 to 120 archives 100; 100 to null archives 100; null to 50 archives
        // nothing, as there was no earlier fee; 100 to 100 archives nothing.
        if (projectDto.ControlFee != project.ControlFee)
        {
            if (project.ControlFee != null)
            {
                var historicalControlFee = new HistoricalControlFeeDto
                {
                    ProjectId = project.Id,
                    ControlFee = project.ControlFee.Value,
                    ValidToDate = _timeProvider.GetLocalNow().DateTime
                };

                // The history row is added to the same context, so one SaveChangesAsync writes it
                // together with the project changes.
                _dbContext.Set<HistoricalControlFee>().Add(ProjectMapper.ToHistoricalControlFee(historicalControlFee));
            }
        }

        project.ControlFee = projectDto.ControlFee;
        project.Number = projectDto.Number;
        project.Name = projectDto.Name;
        project.Comment = projectDto.Comment;
        project.ProjectManagerId = projectDto.ProjectManagerId;

        try
        {
            await _dbContext.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException ex) when (IsProjectNumberUniqueConstraint(ex))
        {
            LogCouldNotUpdateProjectDuplicateNumber(_logger, ex);
            throw new ProjectNumberConflictException(ex);
        }

        // The navigation loaded with the project may still point to the old manager. Reloading it
        // by the new id, or clearing it when the id is null, keeps the returned DTO consistent.
        if (project.ProjectManagerId != null)
        {
            await _dbContext.Entry(project).Reference(value => value.ProjectManager).LoadAsync(cancellationToken);
        }
        else
        {
            project.ProjectManager = null;
        }

        LogUpdatedProject(_logger, project.Id, project.ProjectManagerId, project.ControlFee);

        // The query includes the history row written by this save. It is untracked because it is
        // only read to build the DTO.
        var historicalControlFees = await _dbContext.Set<HistoricalControlFee>()
            .AsNoTracking()
            .Where(fee => fee.ProjectId == project.Id)
            .ToListAsync(cancellationToken);

        return ProjectMapper.ToProjectDto(project, historicalControlFees);
    }

    public async Task DeleteProjectAsync(Project project, CancellationToken cancellationToken)
    {
        _dbContext.Projects.Remove(project);
        await _dbContext.SaveChangesAsync(cancellationToken);
        LogDeletedProject(_logger, project.Id);
    }

    private static bool IsProjectNumberUniqueConstraint(DbUpdateException exception)
    {
        // The check looks at the provider's message text. It matches the Number index name or any
        // "UNIQUE KEY constraint" message.
        return exception.InnerException?.Message?.Contains("IX_Projects_Number") == true
            || exception.InnerException?.Message?.Contains("UNIQUE KEY constraint") == true;
    }

    /// <summary>
    /// Event ids 2053 to 2057 are used once each, so log entries can be filtered per operation.
    /// </summary>
    [LoggerMessage(EventId = 2053, Level = LogLevel.Error, Message = "Could not create project - duplicate number")]
    private static partial void LogCouldNotCreateProjectDuplicateNumber(
        ILogger logger,
        Exception exception);

    [LoggerMessage(EventId = 2054, Level = LogLevel.Information, Message = "Created project {ProjectId}. ProjectManagerId={ProjectManagerId}")]
    private static partial void LogCreatedProject(
        ILogger logger,
        int projectId,
        int? projectManagerId);

    [LoggerMessage(EventId = 2055, Level = LogLevel.Error, Message = "Could not update project - duplicate number")]
    private static partial void LogCouldNotUpdateProjectDuplicateNumber(
        ILogger logger,
        Exception exception);

    [LoggerMessage(EventId = 2056, Level = LogLevel.Information, Message = "Updated project {ProjectId}. ProjectManagerId={ProjectManagerId}, ControlFee={ControlFee}")]
    private static partial void LogUpdatedProject(
        ILogger logger,
        int projectId,
        int? projectManagerId,
        int? controlFee);

    [LoggerMessage(EventId = 2057, Level = LogLevel.Information, Message = "Deleted project {ProjectId}")]
    private static partial void LogDeletedProject(ILogger logger, int projectId);
}
