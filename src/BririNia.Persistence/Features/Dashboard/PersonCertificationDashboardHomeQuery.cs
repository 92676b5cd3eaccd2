/*
 * Counts person approvals that are currently valid, meaning status 1 with no revocation date. It
 * does so with one read-only EF Core count query against the injected context.
 */
using BririNia.Application.Features.Dashboard;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using System.Threading;
using System.Threading.Tasks;

namespace BririNia.Persistence.Features.Dashboard;

public sealed class PersonCertificationDashboardHomeQuery : IPersonCertificationDashboardHomeQuery
{
    /// <summary>
    /// Rule: <c>ApprovalStatusId == 1</c> and <c>RevocedDate == null</c>.
    /// </summary>
    private const int ValidApprovalStatusId = 1;

    private readonly CertContext _dbContext;

    public PersonCertificationDashboardHomeQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// The filter is passed to CountAsync, so EF Core translates it into a single SQL COUNT and
    /// loads no rows. The cancellation token flows to the database call.
    /// </summary>
    public Task<int> CountActivePersonCertificationsAsync(CancellationToken cancellationToken) =>
        _dbContext.PersonApprovals
            .AsNoTracking()
            .CountAsync(
                pa => pa.ApprovalStatusId == ValidApprovalStatusId &&
                      pa.RevocedDate == null,
                cancellationToken);
}
