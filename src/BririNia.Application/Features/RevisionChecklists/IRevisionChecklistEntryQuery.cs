/*
 * Reads for one checklist section: the attachment storage context, all entries, one entry by id,
 * and one entry's file metadata, each with a nullable result.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public interface IRevisionChecklistEntryQuery
{
    Task<RevisionChecklistAttachmentStorageContext?> GetRevisionChecklistAttachmentStorageContextAsync(int sectionId, CancellationToken cancellationToken);

    Task<List<RevisionChecklistTaskMessageDto>?> GetEntriesAsync(int sectionId, CancellationToken cancellationToken = default);

    Task<RevisionChecklistTaskMessageDto?> GetEntryAsync(int sectionId, int entryId, CancellationToken cancellationToken = default);

    Task<RevisionChecklistEntryFileStorageMetadata?> GetEntryFileMetadataAsync(int sectionId, int entryId, CancellationToken cancellationToken = default);
}
