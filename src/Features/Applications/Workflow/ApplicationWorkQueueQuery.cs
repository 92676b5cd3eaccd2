using BririNia.Application.Features.Applications.Workflow;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Applications.Workflow;

public sealed partial class ApplicationWorkQueueQuery : IApplicationWorkflowQuery
{
    /// <summary>
    /// Отбирает заявки для выбранного представления очереди:
    /// обработанные, ожидающие или текущие.
    /// </summary>
    internal static IQueryable<ApplicationSubmission> ApplyView(
        IQueryable<ApplicationSubmission> applications,
        string view, ApplicationWorkflowQueueActor actor,
        IQueryable<ApplicationWorkflowTask> actionableTasks)
    {
        return view switch
        {
            "Handled" => applications.Where(application =>
                application.ArchivedAt != null || application.Status ==
                ApplicationSubmissionStatus.Completed || application.Status ==
                ApplicationSubmissionStatus.Returned),
            "Waiting" => applications.Where(application =>
                !(application.InternalWorkflow == null && actor.WorkflowEnabled && actor.IsSic
                  && application.ArchivedAt == null
                  && application.Status != ApplicationSubmissionStatus.Completed
                  && application.Status != ApplicationSubmissionStatus.Returned)
                && !actionableTasks.Any(task => task.ApplicationSubmissionId == application.Id)),
            _ => applications.Where(application =>
                application.InternalWorkflow == null && actor.WorkflowEnabled && actor.IsSic
                && application.ArchivedAt == null
                && application.Status != ApplicationSubmissionStatus.Completed
                && application.Status != ApplicationSubmissionStatus.Returned
                || actionableTasks.Any(task =>
                    task.ApplicationSubmissionId == application.Id))
        };
    }

    /// <summary>
    /// Задачи помощника, которые сотрудник может взять в работу.
    /// </summary>
    internal static IQueryable<ApplicationWorkflowTask> ApplyTaskActionability(
        IQueryable<ApplicationWorkflowTask> tasks,
        ApplicationWorkflowQueueActor actor)
    {
        var employeeId = actor.EmployeeId;
        var canTakeUnassigned = actor.AccessScope.CanReadAll;
        var canReviewFollowUp = actor.IsSic || actor.IsResearchLeader || actor.IsProjectLeader;

        return tasks.Where(task =>
            task.State == ApplicationWorkflowTaskState.Ready
            && (task.AssignedEmployeeId == employeeId
                || task.AssignedEmployeeId == null && canTakeUnassigned)
            && task.Workflow.ApplicationSubmission.ArchivedAt == null
            && task.Workflow.ApplicationSubmission.Status != ApplicationSubmissionStatus.Completed
            && task.Workflow.ApplicationSubmission.Status != ApplicationSubmissionStatus.Returned
            && (
                task.Type == ApplicationWorkflowTaskType.AssignmentReview
                && actor.IsSic
                && task.Workflow.Stage == ApplicationInternalWorkflowStage.AssignmentReview ||
                task.Type == ApplicationWorkflowTaskType.ResearchStructuring
                && actor.IsResearchLeader
                && task.Workflow.ApplicationSubmission.AssignedHeadOfResearchId == employeeId
                && task.Workflow.Stage == ApplicationInternalWorkflowStage.ResearchStructuring ||
                task.Type == ApplicationWorkflowTaskType.ProjectAssessment
                && actor.IsProjectLeader
                && task.AssessmentId != null
                && task.Workflow.ApplicationSubmission.ProjectLeaderAssignments.Any(
                    assignment => assignment.AssessmentId == task.AssessmentId
                        && assignment.ProjectLeaderId == employeeId
                        && (assignment.AssessmentState == ApplicationAssessmentState.Waiting
                            || assignment.AssessmentState == ApplicationAssessmentState.InProgress))
                && !task.Workflow.Tasks.Any(other =>
                    other.AssessmentId == task.AssessmentId
                    && other.State == ApplicationWorkflowTaskState.InProgress) ||
                task.Type == ApplicationWorkflowTaskType.ProjectAssessmentFinalization
                && actor.IsResearchLeader
                && task.Workflow.ApplicationSubmission.AssignedHeadOfResearchId == employeeId
                && task.AssessmentId != null
                && task.Workflow.ApplicationSubmission.ProjectLeaderAssignments.Any(assignment =>
                    assignment.AssessmentId == task.AssessmentId
                    && assignment.AssessmentState == ApplicationAssessmentState.Completed) ||
                task.Type == ApplicationWorkflowTaskType.ResearchResultsPreparation
                && actor.IsResearchLeader
                && task.Workflow.ApplicationSubmission.AssignedHeadOfResearchId == employeeId
                && task.Workflow.Stage == ApplicationInternalWorkflowStage.ResearchResultsPreparation ||
                task.Type == ApplicationWorkflowTaskType.FinalDecisionPreparation
                && actor.IsSic
                && task.Workflow.Stage == ApplicationInternalWorkflowStage.FinalDecision ||
                task.Type == ApplicationWorkflowTaskType.FollowUpLetterPreparation
                && actor.IsSic
                && task.FollowUpId != null
                && task.Workflow.FollowUps.Any(followUp =>
                    followUp.Id == task.FollowUpId
                    && (followUp.State == ApplicationFollowUpState.NotStarted
                        || followUp.State == ApplicationFollowUpState.RevisionRequested)
                    && (followUp.CoordinatorEmployeeId == null
                        || followUp.CoordinatorEmployeeId == employeeId)) ||
                task.Type == ApplicationWorkflowTaskType.FollowUpLetterReview
                && canReviewFollowUp
                && task.FollowUpId != null
                && task.Workflow.FollowUps.Any(followUp =>
                    followUp.Id == task.FollowUpId
                    && followUp.TargetReviewerEmployeeId == employeeId
                    && followUp.State == ApplicationFollowUpState.PreparedForReview)));
    }

    /// <summary>
    /// Задачи, которые помощник должен показывать в колонке «Текущее задание»:
    /// и те, что можно взять в работу прямо сейчас, и те, что уже взяты.
    /// Завершённые, отменённые и ожидающие зависимостей не являются текущим заданием.
    /// </summary>
    internal static IQueryable<ApplicationWorkflowTask> ApplyDisplayTasks(
        IQueryable<ApplicationWorkflowTask> tasks)
    {
        return tasks.Where(task =>
            task.State == ApplicationWorkflowTaskState.Ready
            || task.State == ApplicationWorkflowTaskState.InProgress);
    }

    private static IQueryable<ApplicationSubmission> ApplyActive(
        IQueryable<ApplicationSubmission> applications)
    {
        return applications.Where(application =>
            application.ArchivedAt == null
            && application.Status != ApplicationSubmissionStatus.Completed
            && application.Status != ApplicationSubmissionStatus.Returned);
    }

    private static ApplicationWorkflowQueueItemDto MapQueueItem(
        ApplicationSubmission application, ApplicationWorkflowQueueActor actor)
    {
        var tasks = Tasks(application);
        var actionabilityState = CreateActionabilityState(application);
        var decision = ApplicationWorkflowActionabilityDecision.Evaluate(actor, actionabilityState);
        var nextTask = tasks.FirstOrDefault(decision.IsTaskActionable)
                       ?? tasks.FirstOrDefault(ApplicationWorkflowActionabilityDecision.IsTaskDisplayable);
        var requiredAssessments = application.ProjectLeaderAssignments.Count(assignment =>
            assignment.IsRequired
            && assignment.AssessmentState != ApplicationAssessmentState.Cancelled);
        var blockedAssessments = application.ProjectLeaderAssignments.Count(assignment =>
            assignment.IsRequired
            && assignment.AssessmentState == ApplicationAssessmentState.RevisionRequested);
        var internalWorkflow = application.InternalWorkflow;

        return new ApplicationWorkflowQueueItemDto(
            application.Id,
            application.SubmissionNumber,
            internalWorkflow?.ReviewedCompanyName ?? application.Company?.Name,
            internalWorkflow?.Stage ?? ApplicationInternalWorkflowStage.AssignmentReview,
            nextTask,
            tasks,
            requiredAssessments,
            blockedAssessments,
            application.AssignedHeadOfResearchId,
            HeadOfResearchName: null,
            internalWorkflow != null,
            Enum.GetValues<ApplicationWorkflowCapability>()
                .Where(decision.AllowedCapabilities.Contains)
                .ToArray(),
            application.Status,
            application.ArchivedAt);
    }
}
