/*
 * Gets a checklist with flags for linked messages, progress tasks and not-relevant sections plus
 * its section storage keys, or null, and separately stages its deletion.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.RevisionChecklists;

public interface IRevisionChecklistDeletionStagingRepository
{
    Task<(
        RevisionChecklist Checklist,
        bool HasMessages,
        bool HasProgressTasks,
        bool HasNotRelevantSections,
        IReadOnlyList<string> SectionStorageKeys)?>
        GetRevisionChecklistDeletionContextAsync(int id, CancellationToken cancellationToken = default);

    void StageDeleteRevisionChecklist(RevisionChecklist checklist);
}
