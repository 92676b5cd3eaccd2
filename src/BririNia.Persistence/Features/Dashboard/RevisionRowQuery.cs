/*
 * Builds dashboard revision data from the database: it loads one checklist summary per approval,
 * pairs those summaries with approval rows into RevisionRow objects, loads ordered task rows per
 * checklist, and counts total, completed and overdue tasks per section. CreateRevisionRows looks
 * each approval up in the dictionary from GetChecklistSummaryByApprovalIdAsync, so that call comes
 * first. The checklist ids found in those summaries can then feed the task and section queries.
 * Pass the same now to every call so summary and overdue states agree.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.DataAccess.Common;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using BririNia.Application.Features.Dashboard;

namespace BririNia.Persistence.Features.Dashboard;

internal static class RevisionRowQuery
{
    public static async Task<Dictionary<int, RevisionChecklistSummaryRow>> GetChecklistSummaryByApprovalIdAsync(
        CertContext dbContext,
        DateTime now,
        IReadOnlyCollection<int> approvalIds,
        CancellationToken cancellationToken)
    {
        // The approval id filter is added to the query before it runs, so only matching summaries
        // are fetched; an empty approvalIds gives an empty dictionary.
        var summaryRows = await RevisionChecklistSummaryQuery
            .Build(dbContext, now, true, false)
            .Where(summary => approvalIds.Contains(summary.ApprovalId))
            .ToListAsync(cancellationToken);

        // An approval can have several summary rows, and only the one with the highest
        // RevisionChecklistId is kept. For example, rows with ids 4 and 9 for approval 12 give the
        // entry 12 -> row 9.
        return summaryRows
            .GroupBy(summary => summary.ApprovalId)
            .ToDictionary(
                group => group.Key,
                group => group
                    .OrderByDescending(summary => summary.RevisionChecklistId)
                    .First());
    }

    public static List<RevisionRow> CreateRevisionRows(
        DateTime now,
        IEnumerable<RevisionApprovalRow> approvalRows,
        Dictionary<int, RevisionChecklistSummaryRow> checklistSummaryByApprovalId,
        Func<int?, RevisionChecklistDetail?>? checklistDetail = null)
    {
        return approvalRows
            .Select(row =>
            {
                // An approval with no summary leaves checklistSummaryRow null, and the row is
                // still built with a null summary and a null checklist id passed to the callback.
                checklistSummaryByApprovalId.TryGetValue(row.Id, out var checklistSummaryRow);
                return new RevisionRow(
                    row,
                    checklistSummaryRow,
                    checklistDetail?.Invoke(checklistSummaryRow?.RevisionChecklistId),
                    now);
            })
            .ToList();
    }

    public static async Task<Dictionary<int, List<RevisionChecklistTaskRow>>> GetChecklistTasksByChecklistIdAsync(
        CertContext dbContext,
        IReadOnlyCollection<int> checklistIds,
        CancellationToken cancellationToken)
    {
        // Tasks pass the WhereRelevant rule first and are then limited to the requested
        // checklists; a null description becomes an empty string.
        var taskRows = await RevisionChecklistTaskQueryRules.WhereRelevant(
                dbContext.RevisionChecklistTasks.AsNoTracking())
            .Where(task => checklistIds.Contains(task.Section.RevisionChecklistId))
            .Select(task => new RevisionChecklistTaskRow
            {
                RevisionChecklistId = task.Section.RevisionChecklistId,
                TaskId = task.Id,
                SectionNumber = task.Section.SectionNumber,
                SectionTitle = task.Section.Title,
                Description = task.Description ?? string.Empty,
                AssignedTo = task.AssignedTo,
                DueDate = task.DueDate,
                CompletedAt = task.CompletedAt,
                ProjectLeaderApproved = task.ProjectLeaderApproved,
                QualityAssurerApproved = task.QualityAssurerApproved,
                RequiresProjectLeaderApproval = task.RequiresProjectLeaderApproval,
                RequiresQualityAssurerApproval = task.RequiresQualityAssurerApproval,
                IsActive = task.IsActive,
                Order = task.Order
            })
            .ToListAsync(cancellationToken);

        // Tasks are ordered in memory by section number, then by Order within a section. A
        // checklist with no matching tasks gets no key, so callers must not expect every id to be
        // present.
        return taskRows
            .GroupBy(task => task.RevisionChecklistId)
            .ToDictionary(
                group => group.Key,
                group => group
                    .OrderBy(task => task.SectionNumber)
                    .ThenBy(task => task.Order)
                    .ToList());
    }

    public static async Task<List<RevisionChecklistSectionRow>> GetChecklistSectionSummariesAsync(
        CertContext dbContext,
        DateTime now,
        IReadOnlyCollection<int> checklistIds,
        CancellationToken cancellationToken)
    {
        // Completed and overdue tasks are built on top of this filter, so both counts are subsets
        // of the total.
        var relevantTasks = dbContext.RevisionChecklistTasks.AsNoTracking().Where(task => !task.IsNotRelevant);
        var completedTasks = RevisionChecklistTaskQueryRules.WhereCompleted(relevantTasks);
        var overdueTasks = RevisionChecklistTaskQueryRules.WhereOverdue(relevantTasks, now);

        // Each count runs as a per-section subquery inside one query; a section with no tasks
        // still appears with all counts zero, while sections marked not relevant are left out.
        return await dbContext.RevisionChecklistSections.AsNoTracking()
            .Where(section => !section.IsNotRelevant && checklistIds.Contains(section.RevisionChecklistId))
            .Select(section => new RevisionChecklistSectionRow {
                RevisionChecklistId = section.RevisionChecklistId,
                SectionNumber = section.SectionNumber,
                Title = section.Title,
                TotalTasks = relevantTasks.Count(task => task.SectionId == section.Id),
                CompletedTasks = completedTasks.Count(task => task.SectionId == section.Id),
                OverdueTasks = overdueTasks.Count(task => task.SectionId == section.Id)
            })
            .ToListAsync(cancellationToken);
    }
}
