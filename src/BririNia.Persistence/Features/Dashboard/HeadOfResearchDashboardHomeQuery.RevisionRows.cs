using BririNia.Application.Features.Dashboard;
using BririNia.Persistence.Features.ProductApprovals;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Dashboard;

public sealed partial class HeadOfResearchDashboardHomeQuery
{
    // The revision rows of the head of research's own portfolio, kept as the project leader's dashboard keeps its rows:
    // due within the follow-up window, expired, waiting for reply, under revision or with an open checklist.
    private async Task<List<RevisionRow>> GetHeadOfResearchRevisionRowsAsync(
        DateTime now,
        int employeeId,
        CancellationToken cancellationToken)
    {
        var today = now.Date;
        var followUpWindowEnd = today.AddMonths(_options.RevisionFollowUpWindowMonths);

        var approvalRows = await _dbContext.ProductApprovals
            .AsNoTracking()
            .ApplyRevisionPortfolioRouting()
            .Where(approval =>
                approval.HeadOfResearchId == employeeId
                && RevisionPortfolioApprovalTypeIds.Contains(approval.ApprovalTypeId)
                && approval.ApprovalStatusId != PendingExcludedApprovalStatusId)
            .Select(RevisionApprovalRowProjection.WithControlProjectManager)
            .ToListAsync(cancellationToken);

        var approvalIds = approvalRows.Select(row => row.Id).ToList();
        var checklistSummaries = await RevisionRowQuery.GetChecklistSummaryByApprovalIdAsync(_dbContext, now, approvalIds, cancellationToken);
        return RevisionRowQuery.CreateRevisionRows(now, approvalRows, checklistSummaries)
            .Where(row => row.IsDueWithin(today, followUpWindowEnd)
                || row.IsExpired(today)
                || row.IsWaitingForReply
                || row.UnderRevision
                || row.HasIncompleteChecklist)
            .ToList();
    }
}
