/*
 * Loads, adds and removes single follow-ups on the shared CertContext. Each change is only staged
 * until SaveChangesAsync writes it.
 */
using System.Threading;
using System.Threading.Tasks;
using BririNia.Application.Features.FollowUps;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.FollowUps;

public sealed class FollowUpMutationRepository : IFollowUpMutationRepository
{
    private CertContext dbContext;

    public FollowUpMutationRepository(CertContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public Task<FollowUp?> GetForUpdateAsync(int id, CancellationToken cancellationToken = default)
    {
        // Returns null for an unknown id. The entity is tracked, so edits to it are saved by
        // SaveChangesAsync.
        return dbContext.FollowUps.SingleOrDefaultAsync(followUp => followUp.Id == id, cancellationToken);
    }

    public void Add(FollowUp followUp)
    {
        dbContext.FollowUps.Add(followUp);
    }

    public void Remove(FollowUp followUp)
    {
        // Only marks the entity as deleted; the row is removed at the next save.
        dbContext.FollowUps.Remove(followUp);
    }

    public Task SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return dbContext.SaveChangesAsync(cancellationToken);
    }
}
