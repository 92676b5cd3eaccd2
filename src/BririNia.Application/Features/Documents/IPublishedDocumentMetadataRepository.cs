namespace BririNia.Application.Features.Documents;

public interface IPublishedDocumentMetadataRepository
{
    /// <summary>Stages the approval documents for the given files; the caller saves. Gives the storage keys of the files replaced.</summary>
    Task<IReadOnlyList<string>> PublishAsync(int approvalId, IReadOnlyList<PublishDownloadDocumentMetadata> files, bool publish, CancellationToken cancellationToken);
}
