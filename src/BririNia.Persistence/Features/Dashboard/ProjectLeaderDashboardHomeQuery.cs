/*
 * Builds the project leader's dashboard home data from the certification database. The main method
 * loads the revision approvals the current employee may see, joins them with checklist summaries
 * and keeps only those needing attention. It then runs several independent count queries and a
 * list of priority applications, and bundles them into one result. Each query is awaited before
 * the next starts, because one EF Core context cannot run operations concurrently. A second method
 * passes checklist task lookups straight to the shared revision query helper.
 */
using BririNia.Application.Authentication;
using BririNia.Application.Features.Dashboard;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Utility;
using BririNia.Persistence.DataAccess.Common;
using BririNia.Persistence.Features.ProductApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace BririNia.Persistence.Features.Dashboard;

public sealed class ProjectLeaderDashboardHomeQuery(
    CertContext dbContext,
    IOptions<DashboardHomeOptions> options) : IProjectLeaderDashboardHomeQuery
{
    /// <summary>
    /// Only follow-ups whose approval has this status id are counted.
    /// </summary>
    private const int ValidApprovalStatusId = 1;
    private CertContext _dbContext = dbContext;
    private readonly DashboardHomeOptions _options = options.Value;

    public async Task<ProjectLeaderDashboardHomeData> GetProjectLeaderDashboardDataAsync(
        DateTime now,
        CurrentEmployeeContext userContext,
        CancellationToken cancellationToken)
    {
        // Strips the time of day so the due and expiry checks compare whole days.
        var today = now.Date;
        // AddMonths keeps the day of month and clamps it when needed, so a window of one month
        // starting on the 31st of a month followed by a 30-day month ends on the 30th.
        var followUpWindowEnd = today.AddMonths(_options.RevisionFollowUpWindowMonths);

        var portfolioAccess = RevisionPortfolioAccess.For(userContext);

        // Routing, the portfolio access scope (checked against projects) and the employee
        // assignment scope are applied in the database, then projected and materialised so later
        // steps work in memory.
        var approvalRows = await _dbContext.ProductApprovals
            .AsNoTracking()
            .ApplyRevisionPortfolioRouting()
            .ApplyRevisionPortfolioAccessScope(_dbContext.Projects.AsNoTracking(), portfolioAccess)
            .ApplyRevisionPortfolioEmployeeAssignmentScope(userContext.EmployeeId)
            .Select(RevisionApprovalRowProjection.WithControlProjectManager)
            .ToListAsync(cancellationToken);

        var approvalIds = approvalRows.Select(row => row.Id).ToList();
        // Checklist summaries are fetched only for the approvals just loaded, keyed by approval
        // id, and evaluated against the same timestamp.
        var checklistSummaries = await RevisionRowQuery.GetChecklistSummaryByApprovalIdAsync(_dbContext, now, approvalIds, cancellationToken);
        var portfolioRevisionRows = RevisionRowQuery.CreateRevisionRows(now, approvalRows, checklistSummaries, null);
        // A row is kept if any one of these holds; rows matching none are dropped from the
        // dashboard list.
        var revisionRows = portfolioRevisionRows
            .Where(row => row.IsDueWithin(today, followUpWindowEnd)
                || row.IsExpired(today)
                || row.IsWaitingForReply
                || row.UnderRevision
                || row.HasIncompleteChecklist)
            .ToList();

        var employeeId = userContext.EmployeeId;

        // These counts are taken independently of the portfolio access and assignment scopes
        // above, so they can differ from the number of rows in the list.
        var revisionApprovalCount = await _dbContext.ProductApprovals
            .AsNoTracking()
            .Where(approval => approval.ControlProject != null && approval.ControlProject.ProjectManagerId == employeeId)
            .CountAsync(cancellationToken);

        var myApprovalCount = await _dbContext.ProductApprovals
            .AsNoTracking()
            .Where(approval => approval.ApprovalOfficerId == employeeId)
            .CountAsync(cancellationToken);

        var revisionWaitingCount = await _dbContext.ProductApprovals
            .AsNoTracking()
            .ApplyActiveRevisionPortfolioRouting()
            .Where(RevisionPortfolioWaitingForResponseQuery.Predicate)
            .Where(approval => approval.ControlProject != null && approval.ControlProject.ProjectManagerId == employeeId)
            .CountAsync(cancellationToken);

        var followUpCount = await _dbContext.FollowUps
            .AsNoTracking()
            .Where(followUp =>
                followUp.Product.ProductApproval.ControlProject != null
                && followUp.Product.ProductApproval.ControlProject.ProjectManagerId == employeeId
                && followUp.Product.ProductApproval.ApprovalStatusId == ValidApprovalStatusId
                && followUp.PlannedDate.HasValue
                && followUp.PlannedDate.Value.Year == now.Year)
            .CountAsync(cancellationToken);

        // Active, verified, non-special submissions assigned to this leader, oldest submission
        // first.
        var applications = await _dbContext.ApplicationSubmissions
            .WhereVerified()
            .AsNoTracking()
            .WhereExpanded(submission =>
                submission.ApprovalTypeId != ApprovalTypeId.Special
                && submission.IsActive()
                && submission.ProjectLeaderAssignments.Any(assignment => assignment.ProjectLeaderId == employeeId))
            .OrderBy(submission => submission.SubmittedAt)
            .SelectExpanded(submission => new DashboardPriorityApplicationRow
            {
                Id = submission.Id,
                ApprovalTypeId = submission.ApprovalTypeId,
                ApprovalTypeCode = _dbContext.ApprovalTypes
                    .Where(type => type.Id == submission.ApprovalTypeId)
                    .Select(type => type.Code)
                    .FirstOrDefault(),
                ApplicantName = submission.ApplicantName().Trim(),
                SubmittedAt = submission.SubmittedAt,
                ProjectLeaderAssignmentCount = submission.ProjectLeaderAssignments.Count
            })
            .ToListAsync(cancellationToken);

        return new(
            revisionRows,
            revisionApprovalCount,
            myApprovalCount,
            revisionWaitingCount,
            followUpCount,
            applications);
    }

    /// <summary>
    /// Lets the caller load task rows for checklists it has chosen, grouped by checklist id.
    /// </summary>
    public Task<Dictionary<int, List<RevisionChecklistTaskRow>>> GetRevisionChecklistTasksAsync(
        IReadOnlyCollection<int> revisionChecklistIds,
        CancellationToken cancellationToken)
        => RevisionRowQuery.GetChecklistTasksByChecklistIdAsync(_dbContext, revisionChecklistIds, cancellationToken);
}
