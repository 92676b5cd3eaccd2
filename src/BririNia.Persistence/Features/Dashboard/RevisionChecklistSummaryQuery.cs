/*
 * Composes, without running it, a query that summarizes revision checklists per approval: task
 * totals, completed and overdue counts, and optionally the current section. The task filters come
 * from RevisionChecklistTaskQueryRules and are counted per checklist as correlated subqueries.
 */
using BririNia.Application.Features.Dashboard;
using BririNia.Persistence.DataAccess.Common;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Dashboard;

internal static class RevisionChecklistSummaryQuery
{
    // The progress of the active and completed revision checklists, one row per checklist (only each approval's latest
    // when includeLatestRevisionOnly), with the current section (the first that has open tasks) when includeCurrentChecklistSections.
    internal static IQueryable<RevisionChecklistSummaryRow> Build(
        CertContext dbContext,
        DateTime now,
        bool includeCurrentChecklistSections,
        bool includeLatestRevisionOnly)
    {
        var checklists = dbContext.RevisionChecklists.AsNoTracking()
            .Where(checklist => checklist.IsActive || checklist.CompletedAt != null);
        if (includeLatestRevisionOnly)
        {
            // Latest means highest Id: a checklist is kept only when no checklist of the same
            // approval has a larger Id. For checklists 4 and 9 of one approval, only 9 remains.
            // The comparison runs over all checklists, so a later one that is neither active nor
            // completed still hides an earlier one.
            checklists = checklists.Where(checklist =>
                !dbContext.RevisionChecklists.Any(later => later.ApprovalId == checklist.ApprovalId && later.Id > checklist.Id));
        }

        // Completed, open and overdue tasks are all derived from this one relevant-task query, and
        // overdue is judged against now.
        var tasks = RevisionChecklistTaskQueryRules.WhereRelevant(dbContext.RevisionChecklistTasks.AsNoTracking());
        var completedTasks = RevisionChecklistTaskQueryRules.WhereCompleted(tasks);
        var openTasks = RevisionChecklistTaskQueryRules.WhereOpen(tasks);
        var overdueTasks = RevisionChecklistTaskQueryRules.WhereOverdue(tasks, now);

        // The current section is the lowest SectionNumber among the checklist's open tasks, and
        // its title is found the same way. Both are null when the flag is off or no task is open.
        return checklists.Select(checklist => new RevisionChecklistSummaryRow
        {
            ApprovalId = checklist.ApprovalId,
            RevisionChecklistId = checklist.Id,
            CompletedAt = checklist.CompletedAt,
            TotalTasks = tasks.Count(task => task.Section!.RevisionChecklistId == checklist.Id),
            CompletedTasks = completedTasks.Count(task => task.Section!.RevisionChecklistId == checklist.Id),
            OverdueTasks = overdueTasks.Count(task => task.Section!.RevisionChecklistId == checklist.Id),
            CurrentSectionNumber = includeCurrentChecklistSections
                ? openTasks
                    .Where(task => task.Section!.RevisionChecklistId == checklist.Id)
                    .OrderBy(task => task.Section!.SectionNumber)
                    .Select(task => (int?)task.Section!.SectionNumber)
                    .FirstOrDefault()
                : null,
            CurrentSectionTitle = includeCurrentChecklistSections
                ? openTasks
                    .Where(task => task.Section!.RevisionChecklistId == checklist.Id)
                    .OrderBy(task => task.Section!.SectionNumber)
                    .Select(task => task.Section!.Title)
                    .FirstOrDefault()
                : null
        });
    }
}
