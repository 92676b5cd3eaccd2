namespace BririNia.Domain.Utility;

/// <summary>
/// Internal workflow stages; None is zero, and the others follow in declared order up to
/// ReadyForApprovalCase.
/// </summary>
public enum ApplicationInternalWorkflowStage
{
    None,
    SicReview,
    AssignmentReview,
    ResearchStructuring,
    ResearchResultsPreparation,
    FinalDecision,
    ReadyForApprovalCase
}
