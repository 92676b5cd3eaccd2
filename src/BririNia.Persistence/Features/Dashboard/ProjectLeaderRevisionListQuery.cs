/*
 * Builds one page of the revision dashboard list: the product approvals in the current employee's
 * accessible revision portfolio where they are revision officer or quality assurer. A composed
 * query adds flags to each approval for a pending reply, its latest active or completed checklist,
 * and open or overdue checklist tasks. The rows are filtered, counted per approval type, ranked by
 * urgency and paged. Checklist summaries, sections and tasks are then loaded only for the
 * approvals on that page and merged into revision rows.
 */
using BririNia.Application.Authentication;
using BririNia.Application.Features.Dashboard;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Persistence.Features.ProductApprovals;
using BririNia.Persistence.DataAccess.Common;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace BririNia.Persistence.Features.Dashboard;

public sealed class ProjectLeaderRevisionListQuery(
    CertContext dbContext,
    IOptions<DashboardHomeOptions> options)
    : IProjectLeaderRevisionListQuery {

    public async Task<ProjectLeaderRevisionListPageData> GetProjectLeaderRevisionPageAsync(
        DateTime now,
        CurrentEmployeeContext userContext,
        ProjectLeaderRevisionListPageParams parameters,
        CancellationToken cancellationToken) {
        var today = now.Date;
        // Example: with today 10 June and a window of 14 days this is 24 June. Uncompleted
        // checklists with incomplete tasks whose approval is valid to that date or earlier rank in
        // urgency tier 1.
        var highSeverityDate = today.AddDays(options.Value.HighSeverityWindowDays);
        // Rows stay in if the approval is waiting for a reply, is under revision, or has an
        // uncompleted checklist. They also stay in if it has no active or completed checklist. So
        // only approvals whose latest checklist is completed and which are neither waiting nor
        // under revision drop out.
        var baseQuery = BuildProjectLeaderRevisionListQuery(now, userContext, parameters.AssignmentRole)
            .Where(row => row.IsWaitingForReply || row.Approval.UnderRevision || (row.RevisionChecklistId != null && row.ChecklistCompletedAt == null) || row.RevisionChecklistId == null);

        // Counts are taken before the type filter is applied, so the type selector shows every
        // type. Approvals without a type code are grouped under an empty string.
        var typeCounts = await baseQuery
            .GroupBy(row => row.Approval.ApprovalTypeCode ?? string.Empty)
            .Select(group => new { ApprovalTypeCode = group.Key, Count = group.Count() })
            .OrderBy(count => count.ApprovalTypeCode)
            .ToListAsync(cancellationToken);
        var typeCountEntries = typeCounts
            .Select(count => new ProjectLeaderRevisionApprovalTypeCount(count.ApprovalTypeCode, count.Count))
            .ToList();

        var normalizedApprovalTypeCode = parameters.ApprovalTypeCode?.Trim();
        if (!string.IsNullOrEmpty(normalizedApprovalTypeCode)) {
            baseQuery = baseQuery.Where(row => row.Approval.ApprovalTypeCode == normalizedApprovalTypeCode);
        }

        // The total comes from the per-type counts already loaded, so no second count query runs.
        // With no type filter the empty-code bucket is included in the total.
        var totalCount = string.IsNullOrEmpty(normalizedApprovalTypeCode)
            ? typeCountEntries.Sum(count => count.Count)
            : typeCountEntries
                .Where(count => string.Equals(count.ApprovalTypeCode, normalizedApprovalTypeCode, StringComparison.OrdinalIgnoreCase))
                .Sum(count => count.Count);

        // Urgency tiers: 0 means an uncompleted checklist with overdue tasks. 1 means incomplete
        // tasks with the validity already ended or within the window. 2 means waiting for a reply.
        // 3 means under revision or with an open checklist. 4 is everything else. The tie-breakers
        // end on Id so the order is fixed across pages; page 3 with size 20 skips 40 rows.
        var rows = await baseQuery
            .OrderBy(row => row.ChecklistCompletedAt == null && row.HasOverdueChecklistTasks
                ? 0
                : row.ChecklistCompletedAt == null && row.HasIncompleteChecklistTasks && (row.Approval.ValidToDate < today || row.Approval.ValidToDate <= highSeverityDate)
                    ? 1
                    : row.IsWaitingForReply
                        ? 2
                        : row.Approval.UnderRevision || (row.RevisionChecklistId != null && row.ChecklistCompletedAt == null)
                            ? 3
                            : 4)
            .ThenBy(row => row.Approval.ValidToDate)
            .ThenBy(row => row.Approval.ApprovalTypeCode)
            .ThenBy(row => row.Approval.Number)
            .ThenBy(row => row.Approval.Id)
            .Skip((parameters.Page - 1) * parameters.PageSize)
            .Take(parameters.PageSize)
            .ToListAsync(cancellationToken);
        // An empty page still returns the total and the type counts. The empty-code bucket is left
        // out of the type list here, as in the normal return.
        if (rows.Count == 0)
            return new(new List<RevisionRow>(), totalCount, typeCountEntries.Where(count => !string.IsNullOrEmpty(count.ApprovalTypeCode)).ToList());

        var approvalIds = rows.Select(row => row.Approval.Id).ToList();
        // Detail is loaded only for the approvals on this page, not for the whole filtered set.
        var checklistSummaryByApprovalId = await RevisionRowQuery.GetChecklistSummaryByApprovalIdAsync(dbContext, now, approvalIds, cancellationToken);
        // OfType<int> drops approvals that have no checklist id.
        var checklistIds = checklistSummaryByApprovalId.Values.Select(summary => summary.RevisionChecklistId).OfType<int>().ToList();
        // When no checklist ids remain, the section and task queries are skipped.
        var sectionsByChecklistId = checklistIds.Count == 0
            ? []
            : await RevisionRowQuery.GetChecklistSectionSummariesAsync(dbContext, now, checklistIds, cancellationToken);
        var tasksByChecklistId = checklistIds.Count == 0
            ? []
            : await RevisionRowQuery.GetChecklistTasksByChecklistIdAsync(dbContext, checklistIds, cancellationToken);
        // Sections are grouped per checklist and ordered by section number for display.
        var sectionsByChecklistIdLookup = sectionsByChecklistId
            .GroupBy(section => section.RevisionChecklistId)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(section => section.SectionNumber).ToList());

        // HasAnyChecklist is computed in the projection and copied onto the approval row, which is
        // what CreateRevisionRows receives.
        foreach (var row in rows) {
            row.Approval.HasAnyChecklist = row.HasAnyChecklist;
        }

        var revisionRows = rows.Select(row => row.Approval).ToList();
        return new(
            RevisionRowQuery.CreateRevisionRows(now, revisionRows, checklistSummaryByApprovalId, ChecklistDetailFrom(sectionsByChecklistIdLookup, tasksByChecklistId)),
            totalCount,
            typeCountEntries.Where(count => !string.IsNullOrEmpty(count.ApprovalTypeCode)).ToList());
    }

    /// <summary>
    /// Returns a lookup that CreateRevisionRows calls per checklist id. A null id, or an id with no
    /// loaded sections or tasks, yields empty lists rather than null.
    /// </summary>
    private static Func<int?, RevisionChecklistDetail> ChecklistDetailFrom(
        Dictionary<int, List<RevisionChecklistSectionRow>> sectionsByChecklistId,
        Dictionary<int, List<RevisionChecklistTaskRow>> tasksByChecklistId) => checklistId => {
            if (checklistId is not int value)
                return new RevisionChecklistDetail(Array.Empty<RevisionChecklistSectionRow>(), Array.Empty<RevisionChecklistTaskRow>());

            return new RevisionChecklistDetail(
                sectionsByChecklistId.GetValueOrDefault(value) ?? new List<RevisionChecklistSectionRow>(),
                tasksByChecklistId.GetValueOrDefault(value) ?? new List<RevisionChecklistTaskRow>());
        };

    /// <summary>
    /// Composes a query and does not run it; the subqueries below are correlated per approval
    /// inside one database query. A role other than RL or QA throws ArgumentOutOfRangeException.
    /// </summary>
    private IQueryable<ProjectLeaderRevisionListProjection> BuildProjectLeaderRevisionListQuery(
        DateTime now,
        CurrentEmployeeContext userContext,
        ProjectLeaderRevisionAssignmentRole assignmentRole) {
        var revisionPortfolio = RevisionPortfolioAccess.For(userContext);
        var portfolioQuery = dbContext.ProductApprovals
            .AsNoTracking()
            .ApplyActiveRevisionPortfolioRouting()
            .ApplyRevisionPortfolioAccessScope(dbContext.Projects.AsNoTracking(), revisionPortfolio);
        var assignmentQuery = assignmentRole switch {
            ProjectLeaderRevisionAssignmentRole.RL => portfolioQuery.Where(approval => approval.RevisionOfficerId == userContext.EmployeeId),
            ProjectLeaderRevisionAssignmentRole.QA => portfolioQuery.Where(approval => approval.QualityAssurerId == userContext.EmployeeId),
            _ => throw new ArgumentOutOfRangeException(nameof(assignmentRole), assignmentRole, null)
        };

        // Checklists count here when active or already completed. The latest one is picked below
        // by the highest Id.
        var activeChecklists = dbContext.RevisionChecklists.AsNoTracking()
            .Where(checklist => checklist.IsActive || checklist.CompletedAt != null);
        // Only tasks on checklists that are active or completed are considered, matching
        // activeChecklists.
        var relevantChecklistTasks = RevisionChecklistTaskQueryRules.WhereRelevant(dbContext.RevisionChecklistTasks.AsNoTracking())
            .Where(task => task.Section.RevisionChecklist != null && (task.Section.RevisionChecklist.IsActive || task.Section.RevisionChecklist.CompletedAt != null));
        var openChecklistTasks = RevisionChecklistTaskQueryRules.WhereOpen(relevantChecklistTasks);
        var overdueChecklistTasks = RevisionChecklistTaskQueryRules.WhereOverdue(relevantChecklistTasks, now);
        // Approval ids matching the waiting-for-response predicate, used below as an uncorrelated
        // membership test.
        var waitingForReplyApprovalIds = dbContext.ProductApprovals.AsNoTracking()
            .Where(RevisionPortfolioWaitingForResponseQuery.Predicate)
            .Select(approval => approval.Id);

        // RevisionChecklistId and ChecklistCompletedAt use the same filter and ordering, so both
        // describe the same checklist. HasAnyChecklist counts every checklist, including inactive
        // uncompleted ones.
        return assignmentQuery
            .Select(RevisionApprovalRowProjection.WithControlProjectManager)
            .Select(approval => new ProjectLeaderRevisionListProjection {
                Approval = approval,
                IsWaitingForReply = waitingForReplyApprovalIds.Contains(approval.Id),
                HasAnyChecklist = dbContext.RevisionChecklists.Any(checklist => checklist.ApprovalId == approval.Id),
                RevisionChecklistId = activeChecklists
                    .Where(checklist => checklist.ApprovalId == approval.Id)
                    .OrderByDescending(checklist => checklist.Id)
                    .Select(checklist => (int?)checklist.Id)
                    .FirstOrDefault(),
                ChecklistCompletedAt = activeChecklists
                    .Where(checklist => checklist.ApprovalId == approval.Id)
                    .OrderByDescending(checklist => checklist.Id)
                    .Select(checklist => checklist.CompletedAt)
                    .FirstOrDefault(),
                HasIncompleteChecklistTasks = openChecklistTasks.Any(task => task.Section.RevisionChecklist.ApprovalId == approval.Id),
                HasOverdueChecklistTasks = overdueChecklistTasks.Any(task => task.Section.RevisionChecklist.ApprovalId == approval.Id)
            });
    }
}
