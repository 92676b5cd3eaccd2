/*
 * Builds the SIC dashboard home figures from the certification database context. It produces
 * counts of expiring product approvals, renewal-pending and contract-pending approvals, open
 * follow-ups and pending verified applications, plus two short priority lists. Every query runs
 * without change tracking and is awaited one after another, because a single EF Core context does
 * not allow concurrent operations. The expiry window and list length come from
 * DashboardHomeOptions, and the pending-reply cutoffs come from PendingReplyOptions, both read
 * once in the constructor.
 */
namespace BririNia.Persistence.Features.Dashboard;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BririNia.Application.Features.Approvals;
using BririNia.Application.Features.Dashboard;
using BririNia.Domain.Utility;
using BririNia.Persistence.DataAccess.Common;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

public sealed class SicDashboardHomeQuery : ISicDashboardHomeQuery
{
  private readonly CertContext dbContext;
  private readonly DashboardHomeOptions _options;
  private readonly PendingReplyOptions _pendingReply;

  public SicDashboardHomeQuery(
      CertContext dbContext,
      IOptions<DashboardHomeOptions> options,
      IOptions<PendingReplyOptions> pendingReplyOptions)
  {
    this.dbContext = dbContext;
    _options = options.Value;
    _pendingReply = pendingReplyOptions.Value;
  }

  /// <summary>
  /// The caller supplies now, so every count and list in one result is computed against the same
  /// moment.
  /// </summary>
  public async Task<SicDashboardHomeData> GetSicDashboardDataAsync(DateTime now, CancellationToken cancellationToken)
  {
    var expiringProductApprovals = await CountExpiringProductApprovalsAsync(now, cancellationToken);
    var renewalPendingApprovals = await CountRenewalPendingApprovalsAsync(now, cancellationToken);
    var contractPendingApprovals = await CountContractPendingApprovalsAsync(now, cancellationToken);

    var openFollowUps = await dbContext.FollowUps
        .AsNoTracking()
        .CountAsync(f => !f.Done, cancellationToken);

    // Uses the same expiry window as the count above, so it returns the soonest-expiring of those
    // approvals, capped at PriorityListMaxItems.
    var priorityProductApprovals = await GetExpiringProductApprovalRowsAsync(now, _options.PriorityListMaxItems, cancellationToken);

    var pendingApplications = await dbContext.ApplicationSubmissions
        .AsNoTracking()
        .WhereVerified()
        .CountAsync(a => a.Status == ApplicationStatus.Pending, cancellationToken);

    // Returns the oldest pending verified submissions first. The approval type code comes from a
    // correlated lookup, and FirstOrDefault leaves it null when no matching type exists.
    var priorityApplications = await dbContext.ApplicationSubmissions
        .AsNoTracking()
        .WhereVerified()
        .Where(a => a.Status == ApplicationStatus.Pending)
        .OrderBy(a => a.SubmittedAt)
        .Take(_options.PriorityListMaxItems)
        .SelectExpanded(a => new DashboardPriorityApplicationRow
        {
          Id = a.Id,
          ApprovalTypeId = a.ApprovalTypeId,
          ApprovalTypeCode = dbContext.ApprovalTypes
                    .Where(type => type.Id == a.ApprovalTypeId)
                    .Select(type => type.Code)
                    .FirstOrDefault(),
          ApplicantName = a.ApplicantName(),
          SubmittedAt = a.SubmittedAt,
        })
        .ToListAsync(cancellationToken);

    return new(
        expiringProductApprovals,
        renewalPendingApprovals,
        contractPendingApprovals,
        openFollowUps,
        pendingApplications,
        priorityProductApprovals,
        priorityApplications);
  }

  private async Task<int> CountExpiringProductApprovalsAsync(DateTime now, CancellationToken cancellationToken)
  {
    // Dropping the time of day keeps the window fixed for a whole day. With ExpiringSoonWindowDays
    // set to 30, the cutoff falls 30 days after today's midnight.
    var today = now.Date;
    var cutoff = today.AddDays(_options.ExpiringSoonWindowDays);

    return await dbContext.ProductApprovals
        .AsNoTracking()
        .WhereExpiringWithin(today, cutoff)
        .CountAsync(cancellationToken);
  }

  private async Task<int> CountRenewalPendingApprovalsAsync(DateTime now, CancellationToken cancellationToken)
  {
    // The renewal cutoff is applied to Approvals, whereas the contract cutoff below is applied to
    // ProductApprovals.
    var cutoff = _pendingReply.RenewalCutoff(now);

    return await dbContext.Approvals
        .AsNoTracking()
        .Where(ApprovalStatusQueryRules.RenewalPending(cutoff))
        .CountAsync(cancellationToken);
  }

  private async Task<int> CountContractPendingApprovalsAsync(DateTime now, CancellationToken cancellationToken)
  {
    var cutoff = _pendingReply.ContractCutoff(now);

    return await dbContext.ProductApprovals
        .AsNoTracking()
        .Where(ApprovalStatusQueryRules.ContractPending(cutoff))
        .CountAsync(cancellationToken);
  }

  private async Task<List<DashboardPriorityApprovalRow>> GetExpiringProductApprovalRowsAsync(DateTime now, int limit, CancellationToken cancellationToken)
  {
    var today = now.Date;
    var cutoff = today.AddDays(_options.ExpiringSoonWindowDays);

    // Ordering by Number after ValidToDate breaks ties between equal expiry dates, so Take picks a
    // repeatable set. HolderName is null when an approval has no holder.
    return await dbContext.ProductApprovals
        .AsNoTracking()
        .WhereExpiringWithin(today, cutoff)
        .OrderBy(pa => pa.ValidToDate)
        .ThenBy(pa => pa.Number)
        .Take(limit)
        .Select(pa => new DashboardPriorityApprovalRow
        {
          Id = pa.Id,
          Number = pa.Number,
          Name = pa.Name,
          HolderName = pa.Holder != null ? pa.Holder.Name : null,
          ApprovalTypeCode = pa.ApprovalType.Code,
          ValidToDate = pa.ValidToDate,
        })
        .ToListAsync(cancellationToken);
  }
}
