using BririNia.Application.Features.Applications.Workflow;
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Applications.Workflow;

public sealed partial class ApplicationWorkQueueQuery : IApplicationWorkflowQuery
{
    internal IQueryable<ApplicationSubmission> ApplyDeadline(
        IQueryable<ApplicationSubmission> applications,
        ApplicationWorkflowDeadlineFilter filter,
        ApplicationWorkflowQueueActor actor,
        IQueryable<ApplicationWorkflowTask> actionableTasks,
        IQueryable<ApplicationWorkflowTask> displayTasks)
    {
        var now = _timeProvider.GetLocalNow();
        var today = now.Date;
        var tomorrow = today.AddDays(1);

        return filter switch
        {
            ApplicationWorkflowDeadlineFilter.Overdue => applications.Where(application =>
                actionableTasks
                    .Where(task => task.ApplicationSubmissionId == application.Id)
                    .OrderBy(task => task.DueAt ?? DateTime.MaxValue)
                    .ThenBy(task => task.Id)
                    .Take(1)
                    .Any(task => task.DueAt < today) ||
                (!actionableTasks.Any(task => task.ApplicationSubmissionId == application.Id) &&
                    displayTasks
                        .Where(task => task.ApplicationSubmissionId == application.Id)
                        .OrderBy(task => task.DueAt ?? DateTime.MaxValue)
                        .ThenBy(task => task.Id)
                        .Take(1)
                        .Any(task => task.DueAt < today))),

            ApplicationWorkflowDeadlineFilter.DueToday => applications.Where(application =>
                actionableTasks
                    .Where(task => task.ApplicationSubmissionId == application.Id)
                    .OrderBy(task => task.DueAt ?? DateTime.MaxValue)
                    .ThenBy(task => task.Id)
                    .Take(1)
                    .Any(task => task.DueAt >= today && task.DueAt < tomorrow) ||
                (!actionableTasks.Any(task => task.ApplicationSubmissionId == application.Id) &&
                    displayTasks
                        .Where(task => task.ApplicationSubmissionId == application.Id)
                        .OrderBy(task => task.DueAt ?? DateTime.MaxValue)
                        .ThenBy(task => task.Id)
                        .Take(1)
                        .Any(task => task.DueAt >= today && task.DueAt < tomorrow))),

            ApplicationWorkflowDeadlineFilter.NoDueDate => applications.Where(application =>
                (application.InternalWorkflow == null && actor.AccessScope.CanReadAll) ||
                actionableTasks
                    .Where(task => task.ApplicationSubmissionId == application.Id)
                    .OrderBy(task => task.DueAt ?? DateTime.MaxValue)
                    .ThenBy(task => task.Id)
                    .Take(1)
                    .Any(task => task.DueAt == null) ||
                (!actionableTasks.Any(task => task.ApplicationSubmissionId == application.Id) &&
                    displayTasks
                        .Where(task => task.ApplicationSubmissionId == application.Id)
                        .OrderBy(task => task.DueAt ?? DateTime.MaxValue)
                        .ThenBy(task => task.Id)
                        .Take(1)
                        .Any(task => task.DueAt == null)) ||
                (!actionableTasks.Any(task => task.ApplicationSubmissionId == application.Id) &&
                    !displayTasks.Any(task => task.ApplicationSubmissionId == application.Id))),

            _ => applications.Where(_ => false)
        };
    }
}
