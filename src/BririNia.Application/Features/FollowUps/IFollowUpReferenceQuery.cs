/*
 * Resolves a FollowUpReferenceRequest into a FollowUpReferenceState of existence and match flags.
 */
namespace BririNia.Application.Features.FollowUps;

public interface IFollowUpReferenceQuery
{
    Task<FollowUpReferenceState> GetReferenceStateAsync(FollowUpReferenceRequest request, CancellationToken cancellationToken = default);
}
