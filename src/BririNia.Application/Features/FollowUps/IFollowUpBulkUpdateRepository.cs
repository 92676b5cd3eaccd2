/*
 * Loads follow-ups by id for editing; SaveChangesAsync then writes the changes. Calls go load,
 * change, then save.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.FollowUps;

public interface IFollowUpBulkUpdateRepository
{
    Task<IReadOnlyList<FollowUp>> GetForUpdateAsync(IReadOnlyCollection<int> followUpIds, CancellationToken cancellationToken = default);
    Task SaveChangesAsync(CancellationToken cancellationToken = default);
}
