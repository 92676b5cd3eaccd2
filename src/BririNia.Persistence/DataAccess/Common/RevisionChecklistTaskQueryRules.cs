using BririNia.Domain.Model;

namespace BririNia.Persistence.DataAccess.Common;

internal static class RevisionChecklistTaskQueryRules
{
    // The tasks that count: neither they nor their section are marked not relevant.
    internal static IQueryable<RevisionChecklistTask> WhereRelevant(IQueryable<RevisionChecklistTask> tasks) =>
        tasks.Where(task => !task.IsNotRelevant && !task.Section!.IsNotRelevant);

    internal static IQueryable<RevisionChecklistTask> WhereCompleted(IQueryable<RevisionChecklistTask> tasks) =>
        tasks.Where(task => task.CompletedAt != null);

    internal static IQueryable<RevisionChecklistTask> WhereOpen(IQueryable<RevisionChecklistTask> tasks) =>
        tasks.Where(task => task.CompletedAt == null);

    // Open tasks whose due date lies before today.
    internal static IQueryable<RevisionChecklistTask> WhereOverdue(IQueryable<RevisionChecklistTask> tasks, DateTime now)
    {
        var today = now.Date;
        return tasks.Where(task => task.CompletedAt == null && task.DueDate != null && task.DueDate < today);
    }
}
