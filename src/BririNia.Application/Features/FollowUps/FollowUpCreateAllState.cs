/*
 * The state that GetCreateAllStateAsync returns for one project manager and year.
 */
namespace BririNia.Application.Features.FollowUps;

public sealed record FollowUpCreateAllState(
    bool ProjectManagerExists,
    IReadOnlyList<FollowUpScheduleApproval> Approvals,
    IReadOnlyDictionary<int, int?> DefaultResultIds);
