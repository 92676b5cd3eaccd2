/*
 * Describes one application for an actionability check, with its assessments and follow-ups as
 * separate lists of their own records, each entry keyed by its own Guid and naming the employees
 * involved by id.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Applications.Workflow;

// The facts of one application that decide which of its tasks an actor can take.
public sealed record ApplicationWorkflowActionabilityState(
    ApplicationInternalWorkflowStage Stage,
    ApplicationStatus Status,
    DateTime? ArchivedAt,
    int? AssignedHeadOfResearchId,
    bool WorkflowInitialized,
    bool CurrentRecommendationSubmitted,
    IReadOnlyList<ApplicationWorkflowAssessmentActionState> Assessments,
    IReadOnlyList<ApplicationWorkflowFollowUpActionState> FollowUps);

/// <summary>
/// One assessment, tied to its project leader by employee id, with its state and a completed-task
/// flag.
/// </summary>
public sealed record ApplicationWorkflowAssessmentActionState(
    Guid AssessmentId,
    int ProjectLeaderId,
    ApplicationAssessmentState State,
    bool HasCompletedTask);

/// <summary>
/// Both employee ids are nullable, so a follow-up may lack a coordinator or target reviewer.
/// </summary>
public sealed record ApplicationWorkflowFollowUpActionState(
    Guid Id,
    int? CoordinatorEmployeeId,
    int? TargetReviewerEmployeeId,
    ApplicationInternalFollowUpState State);
