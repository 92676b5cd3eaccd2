/*
 * Lists person approvals that a shared query rule marks as expiring between the given today and
 * cutoff dates, for a dashboard. It reads them from the injected context, sorts them and maps each
 * one to a dashboard item.
 */
using BririNia.Application.Features.Reports;
using BririNia.Domain.Model;
using BririNia.Persistence.DataAccess.Common;
using BririNia.Persistence.Features.PersonApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Reports;

/// <summary>
/// Fetches the list of soon-expiring person approvals (expiring today or within the period).
/// </summary>
public sealed class DashboardExpiringPersonApprovalQuery : IDashboardExpiringPersonApprovalQuery
{
    /// <summary>
    /// Every call to GetExpiringPersonApprovalsAsync queries through this context.
    /// </summary>
    private readonly CertContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="DashboardExpiringPersonApprovalQuery"/> class.
    /// </summary>
    /// <param name="context">The application DbContext.</param>
    public DashboardExpiringPersonApprovalQuery(CertContext context)
    {
        _context = context;
    }

    /// <inheritdoc />
    public async Task<List<DashboardExpiringPersonApprovalItemDto>> GetExpiringPersonApprovalsAsync(
        DateTime today,
        DateTime cutoff,
        CancellationToken cancellationToken = default)
    {
        // The tag labels the generated SQL, and no-tracking suits read-only results. Sorting puts
        // the earliest expiry first, and Number breaks ties so equal dates keep a fixed order. A
        // null number, name or discipline becomes an empty string, so no item carries a null in
        // those fields.
        return await _context.PersonApprovals
            .TagWith($"{nameof(DashboardExpiringPersonApprovalQuery)}.GetExpiringPersonApprovals")
            .AsNoTracking()
            .Where(ApprovalStatusQueryRules.ExpiringWithin<PersonApproval>(today, cutoff))
            .OrderBy(pa => pa.ValidToDate)
            .ThenBy(pa => pa.Number)
            .SelectExpanded(pa => new DashboardExpiringPersonApprovalItemDto
            {
                ApprovalId = pa.Id,
                Number = pa.Number ?? string.Empty,
                Name = pa.Name ?? string.Empty,
                Discipline = PersonApprovalDisciplineRules.Name(pa, null) ?? string.Empty,
                ValidToDate = pa.ValidToDate
            })
            .ToListAsync(cancellationToken);
    }

}
