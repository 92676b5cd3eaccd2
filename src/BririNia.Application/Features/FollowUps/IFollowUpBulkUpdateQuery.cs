/*
 * Checks an optional officer id and loads the result references that a multi-follow-up update
 * needs, given the follow-up type ids.
 */
namespace BririNia.Application.Features.FollowUps;

public interface IFollowUpBulkUpdateQuery
{
    Task<bool> OfficerExistsAsync(int? officerId, CancellationToken cancellationToken = default);
    Task<FollowUpBulkUpdateReferences> GetReferencesAsync(IReadOnlyCollection<int> followUpTypeIds, int? resultId, CancellationToken cancellationToken = default);
}
