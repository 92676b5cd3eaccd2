/*
 * Looks up, without change tracking, the certified person id recorded on one person approval row,
 * returning null when no row has the given id.
 */
using BririNia.Application.Features.PersonApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.PersonApprovals;

public sealed class PersonApprovalHistoryIdentityQuery : IPersonApprovalHistoryIdentityQuery
{
    private readonly CertContext _dbContext;

    public PersonApprovalHistoryIdentityQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public Task<int?> GetCertifiedPersonIdAsync(
        int personApprovalId,
        CancellationToken cancellationToken = default)
    {
        // The cast to int? makes SingleOrDefaultAsync yield null for a missing approval instead of
        // zero, while two rows with the same id would throw.
        return _dbContext.PersonApprovals
            .AsNoTracking()
            .Where(approval => approval.Id == personApprovalId)
            .Select(approval => (int?)approval.CertifiedPersonId)
            .SingleOrDefaultAsync(cancellationToken);
    }
}
