/*
 * Reads the reference data a bulk follow-up update checks against: whether an officer exists, and
 * the result type or per-type fallback results to use. None of these reads tracks entities.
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

public sealed class FollowUpBulkUpdateQuery : IFollowUpBulkUpdateQuery
{
    private readonly CertContext dbContext;

    public FollowUpBulkUpdateQuery(CertContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public Task<bool> OfficerExistsAsync(int? officerId, CancellationToken cancellationToken = default)
    {
        // A null officer id means no officer is set, so it counts as valid without a query.
        return officerId.HasValue
            ? dbContext.Employees.AnyAsync(employee => employee.Id == officerId.Value, cancellationToken)
            : Task.FromResult(true);
    }

    public async Task<FollowUpBulkUpdateReferences> GetReferencesAsync(
        IReadOnlyCollection<int> followUpTypeIds,
        int? resultId,
        CancellationToken cancellationToken = default)
    {
        // With a result id, its type id is read. An unknown id yields null, and
        // SingleOrDefaultAsync throws if several rows match.
        var resultTypeId = resultId.HasValue
            ? await dbContext.FollowUpResults
                .AsNoTracking()
                .Where(result => result.Id == resultId.Value)
                .Select(result => (int?)result.TypeId)
                .SingleOrDefaultAsync(cancellationToken)
            : null;

        // Without a result id, each requested type id maps to the id of its result whose Name
        // equals string.Empty. Types with no such result are left out of the dictionary. Two such
        // results for one type make ToDictionaryAsync throw on the duplicate key.
        var fallbackResultIds = resultId.HasValue
            ? new Dictionary<int, int?>()
            : await dbContext.FollowUpResults
                .AsNoTracking()
                .Where(result => followUpTypeIds.Contains(result.TypeId) && result.Name == string.Empty)
                .ToDictionaryAsync(result => result.TypeId, result => (int?)result.Id, cancellationToken);

        return new FollowUpBulkUpdateReferences(resultTypeId, fallbackResultIds);
    }
}
