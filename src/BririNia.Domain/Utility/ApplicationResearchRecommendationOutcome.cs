/*
 * The outcome of a research recommendation: Approve is zero and Reject is one.
 */
namespace BririNia.Domain.Utility;

public enum ApplicationResearchRecommendationOutcome
{
    Approve,
    Reject
}
