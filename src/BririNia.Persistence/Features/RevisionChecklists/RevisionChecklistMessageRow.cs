/*
 * Pairs a revision checklist task message DTO with an integer section id.
 */
using BririNia.Application.Features.RevisionChecklists;

namespace BririNia.Persistence.Features.RevisionChecklists;

internal sealed class RevisionChecklistMessageRow {
    public int SectionId { get; init; }

    public required RevisionChecklistTaskMessageDto Message { get; init; }
}
