/*
 * Internal follow-up states, from NotStarted to RevisionRequested, numbered from zero in declared
 * order.
 */
namespace BririNia.Domain.Utility;

public enum ApplicationInternalFollowUpState
{
    NotStarted,
    Requested,
    Sent,
    Escalated,
    PreparedForReview,
    RevisionRequested
}
