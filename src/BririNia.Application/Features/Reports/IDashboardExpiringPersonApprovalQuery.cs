/*
 * Expiring person approvals for the dashboard, with today and the cutoff date supplied by the
 * caller.
 */
namespace BririNia.Application.Features.Reports;

public interface IDashboardExpiringPersonApprovalQuery
{
    Task<List<DashboardExpiringPersonApprovalItemDto>> GetExpiringPersonApprovalsAsync(
        DateTime today,
        DateTime cutoff,
        CancellationToken cancellationToken = default);
}
