using BririNia.Domain.Model;

namespace BririNia.Application.Features.RevisionChecklists;

public interface IRevisionChecklistStateRepository
{
    /// <summary>Loads a checklist tracked, with every checklist of its approval.</summary>
    Task<(IReadOnlyList<RevisionChecklist> ActivationContext, RevisionChecklist Checklist)?> GetChecklistActivationContextAsync(int checklistId, CancellationToken cancellationToken = default);

    /// <summary>Loads a checklist tracked.</summary>
    Task<RevisionChecklist?> GetChecklistForUpdateAsync(int checklistId, CancellationToken cancellationToken = default);

    /// <summary>Loads a task tracked, with every task of its checklist.</summary>
    Task<(IReadOnlyList<RevisionChecklistTask> ChecklistTasks, RevisionChecklistTask Task)?> GetTaskActivationContextAsync(int taskId, CancellationToken cancellationToken = default);

    /// <summary>Loads a task tracked.</summary>
    Task<RevisionChecklistTask?> GetTaskForUpdateAsync(int taskId, CancellationToken cancellationToken = default);

    /// <summary>Loads a section tracked.</summary>
    Task<RevisionChecklistSection?> GetSectionForUpdateAsync(int sectionId, CancellationToken cancellationToken = default);
}
