/*
 * Selects product approvals whose renewal was sent but has no recorded reply, as a translatable
 * query expression.
 */
using System.Linq.Expressions;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.ProductApprovals;

public static class RevisionPortfolioWaitingForResponseQuery
{
    public static Expression<Func<Domain.Model.ProductApproval, bool>> Predicate { get; } =
        approval => approval.RenewalSentDate != null && approval.RenewalRecvDate == null;
}
