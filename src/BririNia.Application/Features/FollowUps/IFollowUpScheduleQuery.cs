/*
 * Loads the create-all state for one project manager and year.
 */
namespace BririNia.Application.Features.FollowUps;

public interface IFollowUpScheduleQuery
{
    Task<FollowUpCreateAllState> GetCreateAllStateAsync(int projectManagerId, int year, CancellationToken cancellationToken = default);
}
