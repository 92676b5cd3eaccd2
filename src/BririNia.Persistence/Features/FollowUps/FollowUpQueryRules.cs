/*
 * Holds two query predicates as expression trees, one for whether an approval's control project
 * has a given project manager and one for whether a follow-up is planned in a given year, plus a
 * placeholder method tied to each by attribute.
 */
using System.Linq.Expressions;
using BririNia.Domain.Model;
using BririNia.Persistence.DataAccess.Common;

namespace BririNia.Persistence.Features.FollowUps;

internal static class FollowUpQueryRules
{
    internal static readonly Expression<Func<ProductApproval, int, bool>> IsControlledByRule =
        (approval, projectManagerId) => approval.ControlProject != null
            && approval.ControlProject.ProjectManagerId == projectManagerId;

    internal static readonly Expression<Func<FollowUp, int, bool>> IsPlannedInRule =
        (followUp, year) => followUp.PlannedDate.HasValue
            && followUp.PlannedDate.Value.Year == year;

    /// <summary>
    /// The body only throws, so this works only where the call is replaced by the named expression,
    /// never when run directly.
    /// </summary>
    [ExpandsTo(nameof(IsControlledByRule))]
    internal static bool IsControlledBy(ProductApproval approval, int projectManagerId) =>
        throw QueryExpansion.PlaceholderCalled(nameof(FollowUpQueryRules), nameof(IsControlledBy));

    [ExpandsTo(nameof(IsPlannedInRule))]
    internal static bool IsPlannedIn(FollowUp followUp, int year) =>
        throw QueryExpansion.PlaceholderCalled(nameof(FollowUpQueryRules), nameof(IsPlannedIn));
}
