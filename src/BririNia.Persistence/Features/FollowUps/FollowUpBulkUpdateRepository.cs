/*
 * Loads the follow-ups picked for a bulk update as tracked entities. Changes the caller makes to
 * them are then written by SaveChangesAsync on the same context.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BririNia.Application.Features.FollowUps;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.FollowUps;

public sealed class FollowUpBulkUpdateRepository : IFollowUpBulkUpdateRepository
{
    private CertContext dbContext;

    public FollowUpBulkUpdateRepository(CertContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public async Task<IReadOnlyList<FollowUp>> GetForUpdateAsync(
        IReadOnlyCollection<int> followUpIds,
        CancellationToken cancellationToken = default)
    {
        // Ids with no matching row are simply absent, so the list can be shorter than followUpIds.
        // An empty id collection gives an empty list.
        return await dbContext.FollowUps
            .Where(followUp => followUpIds.Contains(followUp.Id))
            .ToListAsync(cancellationToken);
    }

    public Task SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return dbContext.SaveChangesAsync(cancellationToken);
    }
}
