/*
 * The single follow-up write path: load one for update, or add or remove one, then call
 * SaveChangesAsync to commit the staged work.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.FollowUps;

public interface IFollowUpMutationRepository
{
    Task<FollowUp?> GetForUpdateAsync(int id, CancellationToken cancellationToken = default);
    void Add(FollowUp followUp);
    void Remove(FollowUp followUp);
    Task SaveChangesAsync(CancellationToken cancellationToken = default);
}
