using BririNia.Application.Features.Dashboard;
using BririNia.Domain.Approval;
using BririNia.Domain.Checklist;
using BririNia.Domain.Utility;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace BririNia.Persistence.Features.Dashboard;

public sealed partial class DashboardHomeQuery : IDashboardHomeQuery
{
    public async Task<ProjectLeaderRevisionListPageData> GetProjectLeaderRevisionListPageDataAsync(
        ProjectLeaderRevisionListQueryParameters parameters,
        DateTime now,
        CurrentUserContext userContext,
        CancellationToken cancellationToken)
    {
        int employeeId = userContext.EmployeeId;
        var today = now.Date;
        var highSeverityDate = today.AddDays(_options.HighSeverityWindowDays);

        IQueryable<ProjectLeaderRevisionListProjection> query = BuildProjectLeaderRevisionListQuery(now, userContext);

        query = query.Where(row =>
            row.RenewalIntent == RenewalIntent.Renewal
            || row.UnderRevision
            || (row.RevisionChecklistId != null && row.ChecklistCompletedAt == null)
            || ((row.RevisionOfficerId == employeeId
                    || row.QualityAssurerId == employeeId
                    || row.ControlProjectManagerId == employeeId)
                && row.RevisionChecklistId == null));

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

        string? normalizedApprovalTypeCode = parameters.ApprovalTypeCode?.Trim();
        if (!string.IsNullOrEmpty(normalizedApprovalTypeCode))
        {
            query = query.Where(row => row.ApprovalTypeCode == normalizedApprovalTypeCode);
        }

        int totalCount = string.IsNullOrEmpty(normalizedApprovalTypeCode)
            ? approvalTypeCounts.Sum(count => count.Count)
            : approvalTypeCounts
                .Where(count => count.ApprovalTypeCode == normalizedApprovalTypeCode)
                .Sum(count => count.Count);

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

        if (pageRows.Count == 0)
        {
            return new ProjectLeaderRevisionListPageData(
                new List<ProjectLeaderRevisionRow>(),
                totalCount,
                approvalTypeCounts.Where(count => !string.IsNullOrEmpty(count.ApprovalTypeCode)).ToList());
        }

        var pageApprovalIds = pageRows.Select(row => row.Id).ToList();

        IQueryable<RevisionChecklistSummaryRow> latestChecklistSummaries = RevisionChecklistSummaryQuery.Build(
            _dbContext,
            now,
            includeCurrentChecklistSections: true,
            includeLatestRevisionOnly: false);

        List<RevisionChecklistSummaryRow> revisionChecklistSummaries = await latestChecklistSummaries
            .Where(summary => pageApprovalIds.Contains(summary.ApprovalId))
            .ToListAsync(cancellationToken);

        var groupedChecklistSummaries = revisionChecklistSummaries
            .GroupBy(summary => summary.ApprovalId)
            .ToDictionary(
                group => group.Key,
                group => group.OrderByDescending(summary => summary.RevisionChecklistId).First());

        var checklistIds = groupedChecklistSummaries.Values
            .Select(summary => summary.RevisionChecklistId)
            .OfType<int>()
            .ToList();

        List<ProjectLeaderRevisionChecklistSectionRow> sectionSummaries = checklistIds.Count == 0
            ? new List<ProjectLeaderRevisionChecklistSectionRow>()
            : await GetChecklistSectionSummariesAsync(now, checklistIds, cancellationToken);

        List<ProjectLeaderRevisionChecklistTaskRow> checklistTaskRows = checklistIds.Count == 0
            ? new List<ProjectLeaderRevisionChecklistTaskRow>()
            : await GetChecklistTaskRowsAsync(checklistIds, cancellationToken);

        Dictionary<int, List<ProjectLeaderRevisionChecklistSectionRow>> sectionSummariesByChecklistId = sectionSummaries
            .GroupBy(section => section.RevisionChecklistId)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(section => section.SectionNumber).ToList());

        Dictionary<int, List<ProjectLeaderRevisionChecklistTaskRow>> taskRowsByChecklistId = checklistTaskRows
            .GroupBy(task => task.RevisionChecklistId)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(task => task.SectionNumber).ThenBy(task => task.Order).ToList());

        var rows = pageRows
            .Select(row => new ProjectLeaderRevisionApprovalRow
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
}
