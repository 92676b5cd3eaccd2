/*
 * One created entry with the notification emails produced alongside it.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public sealed record RevisionChecklistEntryCreateResult(
    RevisionChecklistTaskMessageDto Entry,
    IReadOnlyList<RevisionChecklistNotificationEmail> Notifications);
