using Microsoft.EntityFrameworkCore;
using BririNia.Application.Features.Applications.Workflow;
using BririNia.Domain.Model;

namespace BririNia.Persistence.Features.Applications.Workflow;

public sealed partial class ApplicationWorkQueueQuery : IApplicationWorkflowQuery
{
    internal static IQueryable<ApplicationSubmission> ApplyDueBefore(
        IQueryable<ApplicationSubmission> applications,
        DateTime before,
        IQueryable<ApplicationWorkflowTask> actionableTasks,
        IQueryable<ApplicationWorkflowTask> displayTasks) =>
        applications.Where(application =>
            actionableTasks
                .Where(task => task.ApplicationSubmissionId == application.Id)
                .OrderBy(task => task.DueAt ?? DateTime.MaxValue)
                .ThenBy(task => task.Id)
                .Take(1)
                .Any(task => task.DueAt < before)
            ||
            (!actionableTasks.Any(task => task.ApplicationSubmissionId == application.Id) &&
                displayTasks
                    .Where(task => task.ApplicationSubmissionId == application.Id)
                    .OrderBy(task => task.DueAt ?? DateTime.MaxValue)
                    .ThenBy(task => task.Id)
                    .Take(1)
                    .Any(task => task.DueAt < before)));
}
