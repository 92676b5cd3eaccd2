/*
 * Lists approvals whose contract or renewal was sent more than 14 days ago with no receipt
 * recorded, leaving out one approval status. Both reports take the current local time from the
 * injected clock, filter on it, and project holder name, revision officer name and status name
 * into DTOs. The contract report reads ProductApprovals, while the renewal report reads Approvals.
 */
using Microsoft.EntityFrameworkCore;
using BririNia.Application.Features.Reports;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.Reports;

public sealed class PendingReportsQuery : IPendingReportsQuery
{
    private readonly CertContext _context;
    /// <summary>
    /// Supplies "now" for the 14-day cutoff, so a fixed clock can be passed in place of the system
    /// one.
    /// </summary>
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Approvals with this status id are left out of both reports.
    /// </summary>
    private const int PendingExcludedApprovalStatusId = 2;

    public PendingReportsQuery(CertContext context, TimeProvider? timeProvider = null)
    {
        _context = context;
        // A null argument falls back to the system clock.
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<List<ContractPendingReportDto>> GetContractPendingReport(CancellationToken cancellationToken)
    {
        // Local wall-clock time, not UTC, is compared with the stored sent dates.
        var now = _timeProvider.GetLocalNow().DateTime;

        // Example: a contract sent at noon on day 1 appears only after noon on day 15, because the
        // comparison is strict, and only while ContractReceivedDate is still null.
        var query = _context.ProductApprovals
            .Where(p => p.ContractSentDate != null
                         && now > p.ContractSentDate.Value.AddDays(14)
                         && p.ContractReceivedDate == null
                         && p.ApprovalStatusId != PendingExcludedApprovalStatusId)
            .Include(x => x.ApprovalStatus)
            .Include(x => x.RevisionOfficer)
            .Include(x => x.Holder)
            .Select(d => new ContractPendingReportDto
            {
                Id = d.Id,
                ProductNumber = d.Number,
                ProductName = d.Name,
                HolderName = d.Holder != null ? d.Holder.Name : "",
                ValidToDate = d.ValidToDate,
                ContractSentDate = d.ContractSentDate,
                Comment = d.Comment ?? string.Empty,
                ProjectLeaderForRevision = d.RevisionOfficer != null
                    ? (d.RevisionOfficer.FirstName ?? "") + " " + (d.RevisionOfficer.LastName ?? "")
                    : "",
                ProductStatus = d.ApprovalStatus.Name
            });

        return await query.ToListAsync(cancellationToken);
    }

    public async Task<List<RenewalPendingReportDto>> GetRenewalPendingReport(CancellationToken cancellationToken)
    {
        var now = _timeProvider.GetLocalNow().DateTime;

        // Uses the same 14-day and status rules as the contract report, but applies them to the
        // renewal sent and received dates.
        var query = _context.Approvals
            .Where(p => p.RenewalSentDate != null
                         && now > p.RenewalSentDate.Value.AddDays(14)
                         && p.RenewalRecvDate == null
                         && p.ApprovalStatusId != PendingExcludedApprovalStatusId)
            .Include(x => x.ApprovalStatus)
            .Include(x => x.RevisionOfficer)
            .Include(x => x.Holder)
            .Select(d => new RenewalPendingReportDto
            {
                Id = d.Id,
                ProductNumber = d.Number,
                ProductName = d.Name,
                HolderName = d.Holder != null ? d.Holder.Name : "",
                ValidToDate = d.ValidToDate,
                RenewalSentDate = d.RenewalSentDate,
                Comment = d.Comment ?? string.Empty,
                ProjectLeaderForRevision = d.RevisionOfficer != null
                    ? (d.RevisionOfficer.FirstName ?? "") + " " + (d.RevisionOfficer.LastName ?? "")
                    : "",
                ProductStatus = d.ApprovalStatus.Name
            });

        return await query.ToListAsync(cancellationToken);
    }
}
