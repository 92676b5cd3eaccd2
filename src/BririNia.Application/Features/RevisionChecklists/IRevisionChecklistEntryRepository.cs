/*
 * Creates checklist section entries, either one from a DTO or several sharing one text and a file
 * list, each result bundling the created entries with notification emails; deletion first loads an
 * entry with whether it has replies, then stages its removal.
 */
using BririNia.Application.Features.Notifications;
using BririNia.Domain.Model;

namespace BririNia.Application.Features.RevisionChecklists;

public interface IRevisionChecklistEntryRepository
{
    Task<RevisionChecklistEntryCreateResult?> CreateEntryAsync(
        int sectionId,
        int? taskId,
        RevisionChecklistTaskMessageCreateDto dto,
        string author,
        string authorEmail,
        UserNotificationVisibilityScope? notificationScope,
        CancellationToken cancellationToken);

    /// <summary>
    /// Author, author email and optional notification scope are passed in rather than read from the
    /// DTO.
    /// </summary>
    Task<RevisionChecklistEntriesCreateResult?> CreateEntriesAsync(
        int sectionId,
        int? taskId,
        string text,
        bool isInternal,
        int? replyToMessageId,
        IReadOnlyList<RevisionChecklistEntryFileMetadata> files,
        string author,
        string authorEmail,
        UserNotificationVisibilityScope? notificationScope,
        CancellationToken cancellationToken);

    Task<(RevisionChecklistTaskMessage Entry, bool HasReplies)?> GetEntryDeletionContextAsync(int sectionId, int entryId, CancellationToken cancellationToken);

    Task StageDeleteEntryAsync(RevisionChecklistTaskMessage entry, CancellationToken cancellationToken);
}
