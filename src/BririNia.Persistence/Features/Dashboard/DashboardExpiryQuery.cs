using BririNia.Domain.Model;
using BririNia.Application.Features.Notifications;
using BririNia.Domain.Utility;

namespace BririNia.Persistence.Features.Dashboard;

/// <summary>
/// Shared EF query for <see cref="GetExpiringItemsQuery"/> (persisted warning settings) and
/// <see cref="GetExpiringItemsPreviewQuery"/> (draft warning settings).
/// </summary>
internal static class DashboardExpiryQuery
{
    private static readonly ApprovalTypeId[] NotifiedApprovalTypeIds =
        ProductApprovalNotificationSchedule.NotifiedApprovalTypeIds.ToArray();
}
