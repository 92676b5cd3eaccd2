/*
 * Stages checklist writes: creation returns the new entity at once, while an update first loads an
 * UpdateContext of the checklist with its sections and tasks and passes it back with the new
 * values; active-task recalculation is staged on its own.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.RevisionChecklists;

public interface IRevisionChecklistMutationRepository
{
    RevisionChecklist StageCreateRevisionChecklist(RevisionChecklistCreateDto checklistDto, DateTime createdDate, bool isActive, string approvedBy);

    Task<UpdateContext?> GetRevisionChecklistUpdateContextAsync(int id, CancellationToken cancellationToken = default);

    void StageUpdateRevisionChecklist(UpdateContext context, RevisionChecklistUpdateDto checklistDto, DateTime approvedAt, string approvedBy);

    Task StageActiveTaskRecalculationAsync(int checklistId, CancellationToken cancellationToken);

    sealed record UpdateContext(
        RevisionChecklist Checklist,
        IReadOnlyList<RevisionChecklistSection> Sections,
        IReadOnlyList<RevisionChecklistTask> Tasks);
}
