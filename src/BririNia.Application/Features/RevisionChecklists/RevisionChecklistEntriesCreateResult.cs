/*
 * Entries created in one call, with the notification emails produced alongside them.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public sealed record RevisionChecklistEntriesCreateResult(
    List<RevisionChecklistTaskMessageDto> Entries,
    IReadOnlyList<RevisionChecklistNotificationEmail> Notifications);
