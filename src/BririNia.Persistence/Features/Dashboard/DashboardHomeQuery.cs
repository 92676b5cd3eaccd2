/*
 * Builds one page of the project leader's revision list for the dashboard. The main method narrows
 * a flat per-approval projection to approvals that need revision attention, counts them per
 * approval type before any type filter, then sorts by urgency and takes one page. For the
 * approvals on that page only, it loads checklist summaries, section summaries and tasks in
 * separate queries, groups them by checklist id and hands everything to
 * RevisionRowQuery.CreateRevisionRows. The projection stays an unexecuted IQueryable until it is
 * counted or paged, so the counts and the page rows share one filter.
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

public sealed partial class DashboardHomeQuery(
    CertContext dbContext,
    IOptions<DashboardHomeOptions> options) : IDashboardHomeQuery
{
    private readonly CertContext _dbContext = dbContext;
    /// <summary>
    /// Read once at construction; HighSeverityWindowDays is added to today's date as a day offset.
    /// </summary>
    private readonly DashboardHomeOptions _options = options.Value;

    public async Task<ProjectLeaderRevisionListPageData> GetProjectLeaderRevisionListPageDataAsync(
        ProjectLeaderRevisionListPageParams parameters,
        DateTime now,
        CurrentEmployeeContext userContext,
        CancellationToken cancellationToken)
    {
        int employeeId = userContext.EmployeeId;
        var today = now.Date;
        // With a 30-day window, an approval valid until 20 days from today is on or before this
        // date and counts as high severity.
        var highSeverityDate = today.AddDays(_options.HighSeverityWindowDays);

        IQueryable<ProjectLeaderRevisionListProjection> query = BuildProjectLeaderRevisionListQuery(now, userContext);

        // Keeps approvals marked for renewal, under revision, or with a checklist that is not
        // completed. It also keeps approvals with no checklist yet where the current employee is
        // revision officer, quality assurer or control project manager. An approval whose newest
        // checklist is completed and that is neither renewal nor under revision is dropped.
        query = query.Where(row =>
            row.RenewalIntent == RenewalIntent.Renewal
            || row.UnderRevision
            || (row.RevisionChecklistId != null && row.ChecklistCompletedAt == null)
            || ((row.RevisionOfficerId == employeeId
                    || row.QualityAssurerId == employeeId
                    || row.ControlProjectManagerId == employeeId)
                && row.RevisionChecklistId == null));

        // Counts run before the type filter below, so every type keeps its count while one type is
        // selected. Null type codes are grouped under the empty string so they still add to the
        // total.
        List<ProjectLeaderRevisionApprovalTypeCount> approvalTypeCounts = (await query
            .GroupBy(row => row.ApprovalTypeCode ?? string.Empty)
            .Select(group => new
            {
                ApprovalTypeCode = group.Key,
                Count = group.Count()
            })
            .OrderBy(count => count.ApprovalTypeCode)
            .ToListAsync(cancellationToken))
            .Select(count => new ProjectLeaderRevisionApprovalTypeCount(count.ApprovalTypeCode, count.Count))
            .ToList();

        // Trimming means a blank or whitespace-only code applies no filter.
        string? normalizedApprovalTypeCode = parameters.ApprovalTypeCode?.Trim();
        if (!string.IsNullOrEmpty(normalizedApprovalTypeCode))
        {
            query = query.Where(row => row.ApprovalTypeCode == normalizedApprovalTypeCode);
        }

        // The total comes from the counts already loaded, not from a second count query. With
        // counts A=3 and B=2, no filter gives 5 and the code "B" gives 2.
        int totalCount = string.IsNullOrEmpty(normalizedApprovalTypeCode)
            ? approvalTypeCounts.Sum(count => count.Count)
            : approvalTypeCounts
                .Where(count => count.ApprovalTypeCode == normalizedApprovalTypeCode)
                .Sum(count => count.Count);

        // Urgency buckets: 0 is an uncompleted checklist with overdue tasks. 1 is an uncompleted
        // checklist with open tasks that expires on or before the high-severity date. 2 is
        // renewal. 3 is under revision or an uncompleted checklist. 4 is everything else, such as
        // role-only rows with no checklist. Id as the last tiebreaker makes the order total, so
        // pages do not overlap. Page is 1-based: page 3 of size 20 skips 40 rows.
        List<ProjectLeaderRevisionListProjection> pageRows = await query
            .OrderBy(row =>
                row.ChecklistCompletedAt == null && row.HasOverdueChecklistTasks ? 0
                : row.ChecklistCompletedAt == null && row.HasIncompleteChecklistTasks
                    && (row.ValidToDate < today || row.ValidToDate <= highSeverityDate) ? 1
                : row.RenewalIntent == RenewalIntent.Renewal ? 2
                : row.UnderRevision || row.RevisionChecklistId != null && row.ChecklistCompletedAt == null ? 3
                : 4)
            .ThenBy(row => row.ValidToDate)
            .ThenBy(row => row.ApprovalTypeCode)
            .ThenBy(row => row.Number)
            .ThenBy(row => row.Id)
            .Skip((parameters.Page - 1) * parameters.PageSize)
            .Take(parameters.PageSize)
            .ToListAsync(cancellationToken);

        // An empty page still returns the total and counts. The empty-code bucket is left out of
        // the returned counts but stays in the total.
        if (pageRows.Count == 0)
        {
            return new ProjectLeaderRevisionListPageData(
                new List<RevisionRow>(),
                totalCount,
                approvalTypeCounts.Where(count => !string.IsNullOrEmpty(count.ApprovalTypeCode)).ToList());
        }

        var pageApprovalIds = pageRows.Select(row => row.Id).ToList();

        // Built for all revisions, then narrowed to this page's approval ids, so the query size
        // follows the page size, not the portfolio.
        IQueryable<RevisionChecklistSummaryRow> latestChecklistSummaries = RevisionChecklistSummaryQuery.Build(
            _dbContext,
            now,
            includeCurrentChecklistSections: true,
            includeLatestRevisionOnly: false);

        List<RevisionChecklistSummaryRow> revisionChecklistSummaries = await latestChecklistSummaries
            .Where(summary => pageApprovalIds.Contains(summary.ApprovalId))
            .ToListAsync(cancellationToken);

        // An approval can have several summaries; the one with the highest RevisionChecklistId
        // wins. A null id sorts below any number here, so a summary with a checklist beats one
        // without.
        var groupedChecklistSummaries = revisionChecklistSummaries
            .GroupBy(summary => summary.ApprovalId)
            .ToDictionary(
                group => group.Key,
                group => group.OrderByDescending(summary => summary.RevisionChecklistId).First());

        // OfType<int> drops null checklist ids, so approvals without a checklist ask for no
        // sections or tasks.
        var checklistIds = groupedChecklistSummaries.Values
            .Select(summary => summary.RevisionChecklistId)
            .OfType<int>()
            .ToList();

        // Skips the database round trip when no approval on the page has a checklist.
        List<RevisionChecklistSectionRow> sectionSummaries = checklistIds.Count == 0
            ? new List<RevisionChecklistSectionRow>()
            : await GetChecklistSectionSummariesAsync(now, checklistIds, cancellationToken);

        List<RevisionChecklistTaskRow> checklistTaskRows = checklistIds.Count == 0
            ? new List<RevisionChecklistTaskRow>()
            : await GetChecklistTaskRowsAsync(checklistIds, cancellationToken);

        // Sections are ordered by section number and tasks by section, then by their order within
        // it, so CreateRevisionRows receives them in display order.
        Dictionary<int, List<RevisionChecklistSectionRow>> sectionSummariesByChecklistId = sectionSummaries
            .GroupBy(section => section.RevisionChecklistId)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(section => section.SectionNumber).ToList());

        Dictionary<int, List<RevisionChecklistTaskRow>> taskRowsByChecklistId = checklistTaskRows
            .GroupBy(task => task.RevisionChecklistId)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(task => task.SectionNumber).ThenBy(task => task.Order).ToList());

        // Only approval and role fields are copied. The checklist fields of the projection served
        // filtering and sorting; checklist data for display comes from the summaries loaded above.
        var rows = pageRows
            .Select(row => new RevisionApprovalRow
            {
                Id = row.Id,
                ApprovalTypeCode = row.ApprovalTypeCode,
                Number = row.Number,
                Name = row.Name,
                HolderName = row.HolderName,
                ValidToDate = row.ValidToDate,
                RenewalIntent = row.RenewalIntent,
                UnderRevision = row.UnderRevision,
                RevisionOfficerId = row.RevisionOfficerId,
                RevisionOfficerName = row.RevisionOfficerName,
                QualityAssurerId = row.QualityAssurerId,
                QualityAssurerName = row.QualityAssurerName,
                ControlProjectManagerId = row.ControlProjectManagerId,
                ControlProjectManagerName = row.ControlProjectManagerName
            })
            .ToList();

        return new ProjectLeaderRevisionListPageData(
            CreateProjectLeaderRevisionRows(
                now,
                rows,
                groupedChecklistSummaries,
                sectionSummariesByChecklistId,
                taskRowsByChecklistId),
            totalCount,
            approvalTypeCounts.Where(count => !string.IsNullOrEmpty(count.ApprovalTypeCode)).ToList());
    }

    // The approvals of the employee's revision portfolio with their latest active or completed checklist, as flat rows.
    private IQueryable<ProjectLeaderRevisionListProjection> BuildProjectLeaderRevisionListQuery(
        DateTime now,
        CurrentEmployeeContext userContext)
    {
        // A checklist counts as current when active or completed. The subqueries below pick the
        // highest id among these per approval, for both the id and its completion time.
        var activeChecklists = _dbContext.RevisionChecklists.AsNoTracking()
            .Where(checklist => checklist.IsActive || checklist.CompletedAt != null);
        // Tasks are limited to the shared relevance rule and to checklists that are active or
        // completed. The open and overdue sets are derived from this one set, and the overdue set
        // depends on now.
        var relevantChecklistTasks = RevisionChecklistTaskQueryRules.WhereRelevant(_dbContext.RevisionChecklistTasks.AsNoTracking())
            .Where(task => task.Section!.RevisionChecklist != null && (task.Section.RevisionChecklist.IsActive || task.Section.RevisionChecklist.CompletedAt != null));
        var openChecklistTasks = RevisionChecklistTaskQueryRules.WhereOpen(relevantChecklistTasks);
        var overdueChecklistTasks = RevisionChecklistTaskQueryRules.WhereOverdue(relevantChecklistTasks, now);

        // Portfolio routing and the employee's access scope are applied before the projection, so
        // every later count, filter and page stays inside what the employee may see. Person names
        // are built as first name, a space, then last name. The null! values mean these name and
        // code properties can hold null when a navigation is missing.
        return _dbContext.ProductApprovals
            .AsNoTracking()
            .ApplyActiveRevisionPortfolioRouting()
            .ApplyRevisionPortfolioAccessScope(_dbContext.Projects.AsNoTracking(), RevisionPortfolioAccess.For(userContext))
            .Select(approval => new ProjectLeaderRevisionListProjection
            {
                Id = approval.Id,
                ApprovalTypeCode = approval.ApprovalType != null ? approval.ApprovalType.Code! : null!,
                Number = approval.Number,
                Name = approval.Name,
                HolderName = approval.Holder != null ? approval.Holder.Name! : null!,
                ValidToDate = approval.ValidToDate,
                RenewalIntent = approval.RenewalIntent,
                UnderRevision = approval.UnderRevision,
                RevisionOfficerId = approval.RevisionOfficerId,
                RevisionOfficerName = approval.RevisionOfficer != null
                    ? approval.RevisionOfficer.FirstName + " " + approval.RevisionOfficer.LastName
                    : null!,
                QualityAssurerId = approval.QualityAssurerId,
                QualityAssurerName = approval.QualityAssurer != null
                    ? approval.QualityAssurer.FirstName + " " + approval.QualityAssurer.LastName
                    : null!,
                ControlProjectManagerId = approval.ControlProject != null ? approval.ControlProject.ProjectManagerId : null,
                ControlProjectManagerName = approval.ControlProject != null && approval.ControlProject.ProjectManager != null
                    ? approval.ControlProject.ProjectManager.FirstName + " " + approval.ControlProject.ProjectManager.LastName
                    : null!,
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
                HasIncompleteChecklistTasks = openChecklistTasks.Any(task => task.Section!.RevisionChecklist!.ApprovalId == approval.Id),
                HasOverdueChecklistTasks = overdueChecklistTasks.Any(task => task.Section!.RevisionChecklist!.ApprovalId == approval.Id)
            });
    }

    /// <summary>
    /// Passes this context straight to the shared RevisionRowQuery helper.
    /// </summary>
    private Task<List<RevisionChecklistSectionRow>> GetChecklistSectionSummariesAsync(
        DateTime now,
        IReadOnlyCollection<int> checklistIds,
        CancellationToken cancellationToken) =>
        RevisionRowQuery.GetChecklistSectionSummariesAsync(_dbContext, now, checklistIds, cancellationToken);

    /// <summary>
    /// The helper returns tasks keyed by checklist. They are flattened into one list here and
    /// regrouped by checklist id in the caller.
    /// </summary>
    private async Task<List<RevisionChecklistTaskRow>> GetChecklistTaskRowsAsync(
        IReadOnlyCollection<int> checklistIds,
        CancellationToken cancellationToken) =>
        (await RevisionRowQuery.GetChecklistTasksByChecklistIdAsync(_dbContext, checklistIds, cancellationToken))
            .Values
            .SelectMany(tasks => tasks)
            .ToList();

    /// <summary>
    /// A checklist id with no loaded sections or tasks gets empty lists. A null id gets an empty
    /// RevisionChecklistDetail, so CreateRevisionRows always receives a detail.
    /// </summary>
    private static List<RevisionRow> CreateProjectLeaderRevisionRows(
        DateTime now,
        List<RevisionApprovalRow> rows,
        Dictionary<int, RevisionChecklistSummaryRow> checklistSummaries,
        Dictionary<int, List<RevisionChecklistSectionRow>> sectionsByChecklistId,
        Dictionary<int, List<RevisionChecklistTaskRow>> tasksByChecklistId) =>
        RevisionRowQuery.CreateRevisionRows(now, rows, checklistSummaries, checklistId => checklistId is int id
            ? new RevisionChecklistDetail(sectionsByChecklistId.GetValueOrDefault(id) ?? [], tasksByChecklistId.GetValueOrDefault(id) ?? [])
            : new RevisionChecklistDetail([], []));
}
