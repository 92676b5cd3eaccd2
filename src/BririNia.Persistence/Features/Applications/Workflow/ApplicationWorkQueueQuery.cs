/*
 * Builds a paged work queue of application submissions for one employee as Entity Framework
 * queries that the database runs. GetQueueAsync narrows submissions with ApplyReadAccessScope,
 * drops contention-resolution submissions and builds two task subqueries: tasks the actor can act
 * on now, and Ready or InProgress tasks for display. It counts the three view tabs, then layers
 * the requested view, search, stage, task-state and deadline filters before paging. The chosen
 * page is loaded with its related data and each row is mapped in memory, where
 * CreateActionabilityState and an external decision choose the next task and the allowed
 * capabilities. The deadline filters judge each submission by one head task, taken in the same
 * due-date-then-Id order that the mapped task list uses.
 */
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
    /// <summary>
    /// Clock for ApplyDeadline; a supplied provider fixes what counts as today, otherwise the
    /// system clock is used.
    /// </summary>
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
        // Page numbers below 1 become 1 and page sizes are held to 1..100, so a size of 0 gets one
        // row and a size of 500 gets 100.
        var page = Math.Max(1, query.Page);
        var size = Math.Clamp(query.PageSize, 1, 100);
        var accessScope = actor.AccessScope;
        var applications = _context.ApplicationSubmissions
            .AsNoTracking()
            .ApplyReadAccessScope(accessScope)
            .Where(application => application.ApprovalTypeId != ApprovalTypeId.ContentionResolution);
        // Both task queries stay unexecuted; they are composed into the application filters below
        // and run inside the same SQL statements.
        var actionableTasks = ApplyTaskActionability(_context.ApplicationWorkflowTasks.AsNoTracking(), actor);
        var displayTasks = ApplyDisplayTasks(_context.ApplicationWorkflowTasks.AsNoTracking());
        // Tab counts are taken before the requested view and the search, stage, task-state and
        // deadline filters, so they reflect only access scope and the contention exclusion. Any
        // view name other than Handled or Waiting, MyActions included, falls to ApplyView's
        // default branch. Handled skips ApplyActive, which would remove every row it selects.
        var myActionsCount = await ApplyActive(ApplyView(applications, "MyActions", actor, actionableTasks)).CountAsync(cancellationToken);
        var waitingCount = await ApplyActive(ApplyView(applications, "Waiting", actor, actionableTasks)).CountAsync(cancellationToken);
        var handledCount = await ApplyView(applications, "Handled", actor, actionableTasks).CountAsync(cancellationToken);

        applications = ApplyView(applications, query.View, actor, actionableTasks);
        // Unless handled items are requested, archived, accepted and rejected submissions are
        // dropped; the Handled view is exempt because it consists only of those.
        if (!query.IncludeHandled && query.View != "Handled")
        {
            applications = applications.Where(application =>
                application.ArchivedAt == null &&
                application.Status != ApplicationStatus.Rejected &&
                application.Status != ApplicationStatus.Accepted);
        }
        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            // The trimmed text is matched as a substring of the submission number, the company
            // name or the reviewed company name; a missing company or workflow only disables its
            // own branch.
            var search = query.Search.Trim();
            applications = applications.Where(application =>
                application.SubmissionNumber.Contains(search) ||
                (application.Company != null && application.Company.Name.Contains(search)) ||
                (application.InternalWorkflow != null && application.InternalWorkflow.ReviewedCompanyName != null && application.InternalWorkflow.ReviewedCompanyName.Contains(search)));
        }
        if (query.Stage.HasValue)
        {
            var stage = query.Stage.Value;
            // Submissions without an internal workflow count as being at stage None, so they match
            // only when None is the requested stage.
            applications = applications.Where(application =>
                application.InternalWorkflow != null
                    ? application.InternalWorkflow.Stage == stage
                    : stage == ApplicationInternalWorkflowStage.None);
        }
        if (query.TaskState.HasValue)
        {
            var state = query.TaskState.Value;
            // A submission without a workflow has no task rows, so it counts as having an Active
            // task and matches only that state; otherwise a single task in the state is enough.
            applications = applications.Where(application =>
                application.InternalWorkflow != null
                    ? application.InternalWorkflow.Tasks.Any(task => task.State == state)
                    : state == ApplicationWorkflowTaskState.Active);
        }
        if (query.DueBefore.HasValue)
        {
            // The given day becomes the midnight that starts the next day, which makes the bound
            // inclusive: a due-before of day D keeps tasks due at any time on D.
            var dueStart = query.DueBefore.Value.AddDays(1).ToDateTime(TimeOnly.MinValue);
            applications = ApplyDueBefore(applications, dueStart, actionableTasks, displayTasks);
        }
        if (query.Deadline.HasValue)
        {
            applications = ApplyDeadline(applications, query.Deadline.Value, actor, actionableTasks, displayTasks);
        }

        // Id breaks ties between equal submission times so page boundaries stay stable between
        // requests.
        IQueryable<ApplicationSubmission> ordered = applications
            .OrderByDescending(application => application.SubmittedAt)
            .ThenBy(application => application.Id);
        // The total counts the filtered set before paging; page 3 with size 20 skips 40 rows and
        // takes at most 20.
        var count = await applications.CountAsync(cancellationToken);
        ordered = ordered.Skip((page - 1) * size).Take(size);
        // The includes load every navigation that MapQueueItem and CreateActionabilityState read.
        // AsSplitQuery loads each included collection with its own query instead of one joined row
        // set that repeats a submission for each combination of task, recommendation and
        // follow-up.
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

        // Page and size are returned as clamped, not as requested.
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

    /// <summary>
    /// Collects the facts passed to ApplicationWorkflowActionabilityDecision.Evaluate. A missing
    /// workflow gives stage SicReview here, although the mapped item reports None. A recommendation
    /// counts as submitted only when it is the current one, is neither invalidated nor superseded,
    /// has an Approve or Reject outcome, matches the workflow's present data version and evidence
    /// revision, and no follow-up is Requested, Sent or Escalated.
    /// </summary>
    private static ApplicationWorkflowActionabilityState CreateActionabilityState(ApplicationSubmission application)
    {
        var workflow = application.InternalWorkflow;
        // The == true comparison turns the null from a missing workflow into false.
        var openClarification = workflow?.FollowUps.Any(followUp =>
            followUp.State is ApplicationInternalFollowUpState.Requested
                or ApplicationInternalFollowUpState.Sent
                or ApplicationInternalFollowUpState.Escalated) == true;
        var recommendation = workflow?.Recommendations.FirstOrDefault(value =>
            value.Id == workflow.CurrentRecommendationId);
        var currentRecommendationSubmitted = recommendation is
        {
            IsInvalidated: false,
            IsSuperseded: false,
            Outcome: ApplicationResearchRecommendationOutcome.Approve or ApplicationResearchRecommendationOutcome.Reject
        } &&
            recommendation.ReviewedDataVersion == workflow!.ReviewedDataVersion &&
            recommendation.EvidenceRevision == workflow.EvidenceRevision &&
            !openClarification;
        // Only assignments that have an assessment id are passed on, each flagged by whether any
        // workflow task for that assessment is Completed; follow-ups become an empty array when
        // there is no workflow.
        return new ApplicationWorkflowActionabilityState(
            workflow?.Stage ?? ApplicationInternalWorkflowStage.SicReview,
            application.Status,
            application.ArchivedAt,
            application.AssignedHeadOfResearchId,
            workflow is not null,
            currentRecommendationSubmitted,
            [.. application.ProjectLeaderAssignments.Where(assignment => assignment.AssessmentId.HasValue).Select(assignment =>
                new ApplicationWorkflowAssessmentActionState(
                    assignment.AssessmentId!.Value,
                    assignment.ProjectLeaderId,
                    assignment.AssessmentState,
                    workflow?.Tasks.Any(task =>
                        task.AssessmentId == assignment.AssessmentId &&
                        task.State == ApplicationWorkflowTaskState.Completed) == true))],
            workflow?.FollowUps.Select(followUp => new ApplicationWorkflowFollowUpActionState(
                followUp.Id,
                followUp.CoordinatorEmployeeId,
                followUp.TargetReviewerEmployeeId,
                followUp.State)).ToArray() ?? []);
    }

    /// <summary>
    /// Selects the applications for the chosen queue view:
    /// handled, waiting or current.
    /// </summary>
    internal static IQueryable<ApplicationSubmission> ApplyView(
        IQueryable<ApplicationSubmission> applications,
        string view, ApplicationWorkflowQueueActor actor,
        IQueryable<ApplicationWorkflowTask> actionableTasks)
    {
        // The default view takes a submission when it has no workflow yet, is still open and the
        // actor is a workflow-enabled SIC, or when any actionable task belongs to it; because &&
        // binds tighter than ||, the first group acts as one condition. Waiting is the exact
        // complement of both parts, so every submission falls into exactly one of the two. Handled
        // ignores the actor.
        return view switch
        {
            "Handled" => applications.Where(application =>
                application.ArchivedAt != null || application.Status ==
                ApplicationStatus.Accepted || application.Status ==
                ApplicationStatus.Rejected),
            "Waiting" => applications.Where(application =>
                !(application.InternalWorkflow == null && actor.WorkflowEnabled && actor.IsSic
                  && application.ArchivedAt == null
                  && application.Status != ApplicationStatus.Accepted
                  && application.Status != ApplicationStatus.Rejected)
                && !actionableTasks.Any(task => task.ApplicationSubmissionId == application.Id)),
            _ => applications.Where(application =>
                application.InternalWorkflow == null && actor.WorkflowEnabled && actor.IsSic
                && application.ArchivedAt == null
                && application.Status != ApplicationStatus.Accepted
                && application.Status != ApplicationStatus.Rejected
                || actionableTasks.Any(task =>
                    task.ApplicationSubmissionId == application.Id))
        };
    }

    /// <summary>
    /// The workflow tasks that the employee can take on.
    /// </summary>
    internal static IQueryable<ApplicationWorkflowTask> ApplyTaskActionability(
        IQueryable<ApplicationWorkflowTask> tasks,
        ApplicationWorkflowQueueActor actor)
    {
        var employeeId = actor.EmployeeId;
        // Unassigned Ready tasks can be taken only by an actor whose scope reads all submissions.
        var canTakeUnassigned = actor.AccessScope.CanReadAll;
        // Letter review is open to SIC, research leaders and project leaders, but only for a
        // follow-up PreparedForReview whose target reviewer is the actor; letter preparation needs
        // an SIC and a follow-up NotStarted or RevisionRequested that has no coordinator or is
        // coordinated by the actor.
        var canReviewFollowUp = actor.IsSic || actor.IsResearchLeader || actor.IsProjectLeader;

        // A task is actionable when it is Ready, assigned to the actor or claimable, its
        // submission is still open, and the clause for its type holds. Each clause is a && chain
        // joined by ||. Assignment review and final decision need an SIC at the matching stage.
        // Structuring and results preparation need the assigned head of research at the matching
        // stage. Project assessment needs the actor's own Waiting or InProgress assessment with no
        // task for it already InProgress. Finalization needs the assigned head and a Completed
        // assessment.
        return tasks.Where(task =>
            task.State == ApplicationWorkflowTaskState.Ready
            && (task.AssignedEmployeeId == employeeId
                || task.AssignedEmployeeId == null && canTakeUnassigned)
            && task.Workflow.ApplicationSubmission.ArchivedAt == null
            && task.Workflow.ApplicationSubmission.Status != ApplicationStatus.Accepted
            && task.Workflow.ApplicationSubmission.Status != ApplicationStatus.Rejected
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
                    && (followUp.State == ApplicationInternalFollowUpState.NotStarted
                        || followUp.State == ApplicationInternalFollowUpState.RevisionRequested)
                    && (followUp.CoordinatorEmployeeId == null
                        || followUp.CoordinatorEmployeeId == employeeId)) ||
                task.Type == ApplicationWorkflowTaskType.FollowUpLetterReview
                && canReviewFollowUp
                && task.FollowUpId != null
                && task.Workflow.FollowUps.Any(followUp =>
                    followUp.Id == task.FollowUpId
                    && followUp.TargetReviewerEmployeeId == employeeId
                    && followUp.State == ApplicationInternalFollowUpState.PreparedForReview)));
    }

    /// <summary>
    /// The tasks that the queue shows in the "Current task" column:
    /// both those that can be taken on right now and those already taken.
    /// Completed, cancelled and dependency-waiting tasks are not the current task.
    /// </summary>
    internal static IQueryable<ApplicationWorkflowTask> ApplyDisplayTasks(
        IQueryable<ApplicationWorkflowTask> tasks)
    {
        // Used as the fallback head task when a submission has no actionable task.
        return tasks.Where(task =>
            task.State == ApplicationWorkflowTaskState.Ready
            || task.State == ApplicationWorkflowTaskState.InProgress);
    }

    /// <summary>
    /// Open means not archived and neither accepted nor rejected; it restricts only the MyActions
    /// and Waiting counts.
    /// </summary>
    private static IQueryable<ApplicationSubmission> ApplyActive(
        IQueryable<ApplicationSubmission> applications)
    {
        return applications.Where(application =>
            application.ArchivedAt == null
            && application.Status != ApplicationStatus.Accepted
            && application.Status != ApplicationStatus.Rejected);
    }

    private static ApplicationWorkflowQueueItemDto MapQueueItem(
        ApplicationSubmission application, ApplicationWorkflowQueueActor actor)
    {
        // Tasks come in due order with undated tasks last. The next task is the first one the
        // decision finds actionable, else the first displayable one, else null.
        var tasks = Tasks(application);
        var actionabilityState = CreateActionabilityState(application);
        var decision = ApplicationWorkflowActionabilityDecision.Evaluate(actor, actionabilityState);
        var nextTask = tasks.FirstOrDefault(decision.IsTaskActionable)
                       ?? tasks.FirstOrDefault(ApplicationWorkflowActionabilityDecision.IsTaskDisplayable);
        // Cancelled required assessments are left out of the total, and RevisionRequested is never
        // Cancelled, so the blocked count is always a subset of the required count.
        var requiredAssessments = application.ProjectLeaderAssignments.Count(assignment =>
            assignment.IsRequired
            && assignment.AssessmentState != ApplicationAssessmentState.Cancelled);
        var blockedAssessments = application.ProjectLeaderAssignments.Count(assignment =>
            assignment.IsRequired
            && assignment.AssessmentState == ApplicationAssessmentState.RevisionRequested);
        var internalWorkflow = application.InternalWorkflow;

        // The reviewed company name takes precedence over the company's own name. Capabilities
        // follow enum declaration order, filtered by the decision's allowed set, so their order
        // does not depend on that set.
        return new ApplicationWorkflowQueueItemDto(
            application.Id,
            application.SubmissionNumber,
            internalWorkflow?.ReviewedCompanyName ?? application.Company?.Name,
            internalWorkflow?.Stage ?? ApplicationInternalWorkflowStage.None,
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

    /// <summary>
    /// Judges each submission by its head task: the earliest-due actionable task, with ties broken
    /// by Id, or the earliest-due Ready or InProgress task when none is actionable. DueAt ??
    /// MaxValue sorts undated tasks last, and an undated head never satisfies &lt; before. Example:
    /// with actionable tasks due on day 5 and undated, the head is the day-5 task, which matches a
    /// bound at the midnight starting day 6. An earlier-due task the actor cannot act on is ignored
    /// once any actionable task exists.
    /// </summary>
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

    internal IQueryable<ApplicationSubmission> ApplyDeadline(
        IQueryable<ApplicationSubmission> applications,
        ApplicationWorkflowDeadlineFilter filter,
        ApplicationWorkflowQueueActor actor,
        IQueryable<ApplicationWorkflowTask> actionableTasks,
        IQueryable<ApplicationWorkflowTask> displayTasks)
    {
        // now.Date is the local calendar day at midnight. Overdue means the head task is due
        // before that midnight, and DueToday means it is due within [today, tomorrow). Both use
        // the same head-task choice as ApplyDueBefore.
        var now = _timeProvider.GetLocalNow();
        var today = now.Date;
        var tomorrow = today.AddDays(1);

        // NoDueDate also matches submissions without a workflow when the actor can read all
        // submissions, and submissions with neither actionable nor displayable tasks. Undated
        // tasks sort last, so an undated head means every candidate task is undated. An
        // unrecognised filter value gives an empty result, not an unfiltered one.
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

    /// <summary>
    /// Orders the loaded tasks as the filters order their head task: due date ascending, undated
    /// last, then Id; a submission without a workflow gives an empty array.
    /// </summary>
    private static ApplicationWorkflowTaskDto[] Tasks(ApplicationSubmission application) =>
        application.InternalWorkflow?.Tasks
            .OrderBy(task => task.DueAt ?? DateTime.MaxValue)
            .ThenBy(task => task.Id)
            .Select(task => new ApplicationWorkflowTaskDto(
                task.Id,
                task.Type,
                task.State,
                task.AssignedEmployeeId,
                task.AssignedEmployee?.Name,
                task.AssessmentId,
                task.FollowUpId,
                task.DueAt))
            .ToArray() ?? [];
}
