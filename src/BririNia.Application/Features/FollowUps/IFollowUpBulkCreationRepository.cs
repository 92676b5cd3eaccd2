/*
 * AddRange stages follow-ups, and SaveChangesAsync is the separate call that persists them.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.FollowUps;

public interface IFollowUpBulkCreationRepository
{
    void AddRange(IReadOnlyCollection<FollowUp> followUps);
    Task SaveChangesAsync(CancellationToken cancellationToken = default);
}
