/*
 * Decides, for one loaded application, which workflow tasks an employee may display and act on.
 * Evaluate only stores the actor and the application state. IsTaskDisplayable is static and looks
 * only at the state of the task. IsTaskActionable first applies common gates, then one rule per
 * task type.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Applications.Workflow;

// The in-memory form of the work queue's task actionability (ApplicationWorkQueueQuery.ApplyTaskActionability and
// ApplyDisplayTasks), for the tasks of one loaded application.
public sealed class ApplicationWorkflowActionabilityDecision
{
    /// <summary>
    /// Both fields are set once through Evaluate and read only by IsTaskActionable.
    /// </summary>
    private readonly ApplicationWorkflowQueueActor _actor;
    private readonly ApplicationWorkflowActionabilityState _state;

    /// <summary>
    /// Private, so an instance comes only from Evaluate.
    /// </summary>
    private ApplicationWorkflowActionabilityDecision(
        ApplicationWorkflowQueueActor actor,
        ApplicationWorkflowActionabilityState state)
    {
        _actor = actor;
        _state = state;
    }

    public IReadOnlySet<ApplicationWorkflowCapability> AllowedCapabilities { get; } = new HashSet<ApplicationWorkflowCapability>();

    public static ApplicationWorkflowActionabilityDecision Evaluate(
        ApplicationWorkflowQueueActor actor,
        ApplicationWorkflowActionabilityState state) => new(actor, state);

    /// <summary>
    /// Ready and InProgress tasks are displayed and any other state is hidden; an InProgress task
    /// is displayed but never actionable, because IsTaskActionable needs Ready.
    /// </summary>
    public static bool IsTaskDisplayable(ApplicationWorkflowTaskDto task) =>
        task.State is ApplicationWorkflowTaskState.Ready or ApplicationWorkflowTaskState.InProgress;

    public bool IsTaskActionable(ApplicationWorkflowTaskDto task)
    {
        var employeeId = _actor.EmployeeId;
        // Common gates: the task is Ready, and it is assigned to this employee or unassigned with
        // an actor whose scope can read all. The application must also be neither archived nor
        // Accepted or Rejected. For example, an unassigned Ready task passes for a read-all actor
        // and fails for any other actor.
        if (task.State != ApplicationWorkflowTaskState.Ready
            || !(task.AssignedEmployeeId == employeeId || task.AssignedEmployeeId is null && _actor.AccessScope.CanReadAll)
            || _state.ArchivedAt is not null
            || _state.Status is ApplicationStatus.Accepted or ApplicationStatus.Rejected)
        {
            return false;
        }

        // True only when the actor is a research leader and is this application's assigned head of
        // research; three task types reuse it.
        var leadsResearch = _actor.IsResearchLeader && _state.AssignedHeadOfResearchId == employeeId;
        // Each type adds one rule, and an unlisted type gives false. Assignment review and final
        // decision preparation need IsSic at the matching stage; research structuring and results
        // preparation need leadsResearch at theirs. Project assessment needs a project leader
        // whose own assessment, matched by AssessmentId, is Waiting or InProgress, and its
        // finalization needs leadsResearch and that assessment Completed. Letter preparation needs
        // IsSic, a follow-up that is NotStarted or RevisionRequested, and no coordinator or this
        // one. Letter review needs any of the three roles, this employee as target reviewer, and
        // PreparedForReview.
        return task.Type switch
        {
            ApplicationWorkflowTaskType.AssignmentReview =>
                _actor.IsSic && _state.Stage == ApplicationInternalWorkflowStage.AssignmentReview,
            ApplicationWorkflowTaskType.ResearchStructuring =>
                leadsResearch && _state.Stage == ApplicationInternalWorkflowStage.ResearchStructuring,
            ApplicationWorkflowTaskType.ProjectAssessment =>
                _actor.IsProjectLeader && _state.Assessments.Any(assessment =>
                    assessment.AssessmentId == task.AssessmentId
                    && assessment.ProjectLeaderId == employeeId
                    && assessment.State is ApplicationAssessmentState.Waiting or ApplicationAssessmentState.InProgress),
            ApplicationWorkflowTaskType.ProjectAssessmentFinalization =>
                leadsResearch && _state.Assessments.Any(assessment =>
                    assessment.AssessmentId == task.AssessmentId
                    && assessment.State == ApplicationAssessmentState.Completed),
            ApplicationWorkflowTaskType.ResearchResultsPreparation =>
                leadsResearch && _state.Stage == ApplicationInternalWorkflowStage.ResearchResultsPreparation,
            ApplicationWorkflowTaskType.FinalDecisionPreparation =>
                _actor.IsSic && _state.Stage == ApplicationInternalWorkflowStage.FinalDecision,
            ApplicationWorkflowTaskType.FollowUpLetterPreparation =>
                _actor.IsSic && _state.FollowUps.Any(followUp =>
                    followUp.Id == task.FollowUpId
                    && followUp.State is ApplicationInternalFollowUpState.NotStarted or ApplicationInternalFollowUpState.RevisionRequested
                    && (followUp.CoordinatorEmployeeId is null || followUp.CoordinatorEmployeeId == employeeId)),
            ApplicationWorkflowTaskType.FollowUpLetterReview =>
                (_actor.IsSic || _actor.IsResearchLeader || _actor.IsProjectLeader) && _state.FollowUps.Any(followUp =>
                    followUp.Id == task.FollowUpId
                    && followUp.TargetReviewerEmployeeId == employeeId
                    && followUp.State == ApplicationInternalFollowUpState.PreparedForReview),
            _ => false
        };
    }
}
