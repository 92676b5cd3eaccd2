using BririNia.Application.Features.Applications;
using BririNia.Application.Features.Applications.Workflow;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Applications.Workflow;

public sealed partial class ApplicationWorkQueueQuery : IApplicationWorkflowQuery
{
    private readonly CertContext _context;
    private readonly TimeProvider _timeProvider;

    public ApplicationWorkQueueQuery(CertContext context, TimeProvider? timeProvider = null)
    {
        _context = context;
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<ApplicationWorkflowQueueResult> GetQueueAsync(
        ApplicationWorkflowQueueQuery query,
        ApplicationWorkflowQueueActor actor,
        CancellationToken cancellationToken = default)
    {
        var page = Math.Max(1, query.Page);
        var size = Math.Clamp(query.PageSize, 1, 100);
        var accessScope = actor.AccessScope;
        var applications = _context.ApplicationSubmissions
            .AsNoTracking()
            .ApplyReadAccessScope(accessScope)
            .Where(application => application.ApprovalTypeId != ApprovalTypeId.ContentionResolution);
        var actionableTasks = ApplyTaskActionability(_context.ApplicationWorkflowTasks.AsNoTracking(), actor);
        var displayTasks = ApplyDisplayTasks(_context.ApplicationWorkflowTasks.AsNoTracking());
        var myActionsCount = await ApplyActive(ApplyView(applications, "MyActions", actor, actionableTasks)).CountAsync(cancellationToken);
        var waitingCount = await ApplyActive(ApplyView(applications, "Waiting", actor, actionableTasks)).CountAsync(cancellationToken);
        var handledCount = await ApplyView(applications, "Handled", actor, actionableTasks).CountAsync(cancellationToken);

        applications = ApplyView(applications, query.View, actor, actionableTasks);
        if (!query.IncludeHandled && query.View != "Handled")
        {
            applications = applications.Where(application =>
                application.ArchivedAt == null &&
                application.Status != ApplicationSubmissionStatus.RequireRevision &&
                application.Status != ApplicationSubmissionStatus.Complete);
        }
        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            var search = query.Search.Trim();
            applications = applications.Where(application =>
                application.SubmissionNumber.Contains(search) ||
                (application.Company != null && application.Company.Name.Contains(search)) ||
                (application.InternalWorkflow != null && application.InternalWorkflow.ReviewedCompanyName != null && application.InternalWorkflow.ReviewedCompanyName.Contains(search)));
        }
        if (query.Stage.HasValue)
        {
            var stage = query.Stage.Value;
            applications = applications.Where(application =>
                application.InternalWorkflow != null
                    ? application.InternalWorkflow.Stage == stage
                    : stage == ApplicationInternalWorkflowStage.None);
        }
        if (query.TaskState.HasValue)
        {
            var state = query.TaskState.Value;
            applications = applications.Where(application =>
                application.InternalWorkflow != null
                    ? application.InternalWorkflow.Tasks.Any(task => task.State == state)
                    : state == ApplicationWorkflowTaskState.Active);
        }
        if (query.DueBefore.HasValue)
        {
            var dueStart = query.DueBefore.Value.AddDays(1).ToDateTime(TimeOnly.MinValue);
            applications = ApplyDueBefore(applications, dueStart, actionableTasks, displayTasks);
        }
        if (query.Deadline.HasValue)
        {
            applications = ApplyDeadline(applications, query.Deadline.Value, actor, actionableTasks, displayTasks);
        }

        IQueryable<ApplicationSubmission> ordered = applications
            .OrderByDescending(application => application.SubmittedAt)
            .ThenBy(application => application.Id);
        var count = await applications.CountAsync(cancellationToken);
        ordered = ordered.Skip((page - 1) * size).Take(size);
        var rows = await ordered
            .Include(application => application.Company)
            .Include(application => application.ProjectLeaderAssignments)
            .Include(application => application.InternalWorkflow)
                .ThenInclude(workflow => workflow!.Tasks)
                .ThenInclude(task => task.AssignedEmployee)
            .Include(application => application.InternalWorkflow)
                .ThenInclude(workflow => workflow!.Recommendations)
            .Include(application => application.InternalWorkflow)
                .ThenInclude(workflow => workflow!.FollowUps)
            .AsSplitQuery()
            .ToListAsync(cancellationToken);

        return new ApplicationWorkflowQueueResult(
            rows.Select(application =>
            {
                return MapQueueItem(application, actor);
            }).ToArray(),
            count,
            page,
            size,
            new ApplicationWorkflowQueueCounts(myActionsCount, waitingCount, handledCount));
    }
}
