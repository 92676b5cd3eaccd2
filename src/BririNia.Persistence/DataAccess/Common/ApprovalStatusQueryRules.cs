/*
 * Builds reusable expression-tree predicates over approvals, which a query provider can translate,
 * filtering by status and by valid-to, renewal and contract dates. The date-window rules truncate
 * their inputs to the day, while the pending rules compare against the raw cutoff.
 */
using System.Linq.Expressions;
using BririNia.Domain.Model;

namespace BririNia.Persistence.DataAccess.Common;

internal static class ApprovalStatusQueryRules
{
    /// <summary>
    /// Each read builds a new array, so callers can't alter a shared list.
    /// </summary>
    internal static int[] ValidStatusIds => [(int)Enums.Approval.ApprovalStatuses.Valid];
    internal static int[] InvalidStatusIds => [(int)Enums.Approval.ApprovalStatuses.Invalid];
    internal static int[] UnderWorkStatusIds =>
    [
        (int)Enums.Approval.ApprovalStatuses.Submitted,
        (int)Enums.Approval.ApprovalStatuses.UnderRenewal
    ];

    internal static Expression<Func<Approval, bool>> HasCurrentValidToDate(DateTime asOf)
    {
        // Truncating means an approval valid until today still counts: asOf 14:30 compares against
        // 00:00 that day, and a null valid-to counts as open-ended.
        var asOfDate = asOf.Date;
        return approval => approval.ValidToDate == null || approval.ValidToDate >= asOfDate;
    }

    internal static Expression<Func<ProductApproval, bool>> ProductApprovalExpiringWithin(
        DateTime asOf,
        DateTime cutoff) => ExpiringWithin<ProductApproval>(asOf, cutoff);

    // Valid, unrevoked approvals of any kind whose valid-to date falls between the two days.
    internal static Expression<Func<TApproval, bool>> ExpiringWithin<TApproval>(
        DateTime asOf,
        DateTime cutoff)
        where TApproval : Approval
    {
        // Both bounds become midnight and are inclusive, so asOf Monday 15:00 with cutoff Friday
        // 09:00 keeps valid-to dates from Monday 00:00 through Friday 00:00.
        var startDate = asOf.Date;
        var cutoffDate = cutoff.Date;
        return approval =>
            approval.ApprovalStatusId == (int)Enums.Approval.ApprovalStatuses.Valid &&
            approval.RevocedDate == null &&
            approval.ValidToDate != null &&
            approval.ValidToDate >= startDate &&
            approval.ValidToDate <= cutoffDate;
    }

    internal static IQueryable<ProductApproval> WhereExpiringWithin(this IQueryable<ProductApproval> approvals, DateTime asOf, DateTime cutoff) =>
        approvals.Where(ExpiringWithin<ProductApproval>(asOf, cutoff));

    /// <summary>
    /// The cutoff keeps its time of day, and any status except Invalid qualifies.
    /// </summary>
    internal static Expression<Func<Approval, bool>> RenewalPending(DateTime cutoff) =>
        approval =>
            approval.ApprovalStatusId != (int)Enums.Approval.ApprovalStatuses.Invalid &&
            approval.RenewalSentDate != null &&
            approval.RenewalSentDate <= cutoff &&
            approval.RenewalRecvDate == null;

    internal static Expression<Func<ProductApproval, bool>> ContractPending(DateTime cutoff) =>
        approval =>
            approval.ApprovalStatusId != (int)Enums.Approval.ApprovalStatuses.Invalid &&
            approval.ContractSentDate != null &&
            approval.ContractSentDate <= cutoff &&
            approval.ContractReceivedDate == null;
}
