/*
 * The eight workflow task types, from assignment review to follow-up letter review, numbered from
 * zero in declared order.
 */
namespace BririNia.Domain.Utility;

public enum ApplicationWorkflowTaskType
{
    AssignmentReview,
    ResearchStructuring,
    ProjectAssessment,
    ProjectAssessmentFinalization,
    ResearchResultsPreparation,
    FinalDecisionPreparation,
    FollowUpLetterPreparation,
    FollowUpLetterReview
}
