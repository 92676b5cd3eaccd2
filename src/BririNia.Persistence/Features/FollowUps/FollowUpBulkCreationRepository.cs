/*
 * Stages a batch of new follow-ups on the shared CertContext; nothing reaches the database until
 * SaveChangesAsync runs.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BririNia.Application.Features.FollowUps;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.FollowUps;

public sealed class FollowUpBulkCreationRepository : IFollowUpBulkCreationRepository
{
    private CertContext dbContext;

    public FollowUpBulkCreationRepository(CertContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public void AddRange(IReadOnlyCollection<FollowUp> followUps)
    {
        dbContext.FollowUps.AddRange(followUps);
    }

    /// <summary>
    /// Returns the context's save task, so all follow-ups staged by AddRange, and any other changes
    /// tracked by the same context, are written in one call.
    /// </summary>
    public Task SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return dbContext.SaveChangesAsync(cancellationToken);
    }
}
