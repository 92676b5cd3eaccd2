using System.Linq.Expressions;
using BririNia.Domain.Model;

namespace BririNia.Persistence.DataAccess.Common;

internal static class ApprovalStatusQueryRules
{
    internal static int[] ValidStatusIds => [(int)Enums.Approval.ApprovalStatuses.Valid];
    internal static int[] InvalidStatusIds => [(int)Enums.Approval.ApprovalStatuses.Invalid];
    internal static int[] UnderWorkStatusIds =>
    [
        (int)Enums.Approval.ApprovalStatuses.Submitted,
        (int)Enums.Approval.ApprovalStatuses.UnderRenewal
    ];

    internal static Expression<Func<Approval, bool>> HasCurrentValidToDate(DateTime asOf)
    {
        var asOfDate = asOf.Date;
        return approval => approval.ValidToDate == null || approval.ValidToDate >= asOfDate;
    }

    internal static Expression<Func<ProductApproval, bool>> ProductApprovalExpiringWithin(
        DateTime asOf,
        DateTime cutoff)
    {
        var startDate = asOf.Date;
        var cutoffDate = cutoff.Date;
        return approval =>
            approval.ApprovalStatusId == (int)Enums.Approval.ApprovalStatuses.Valid &&
            approval.RevocedDate == null &&
            approval.ValidToDate != null &&
            approval.ValidToDate >= startDate &&
            approval.ValidToDate <= cutoffDate;
    }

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
