/*
 * The states of an assessment, from Waiting to Cancelled, numbered from zero in declared order.
 */
namespace BririNia.Domain.Utility;

public enum ApplicationAssessmentState
{
    Waiting,
    InProgress,
    RevisionRequested,
    Completed,
    Cancelled
}
