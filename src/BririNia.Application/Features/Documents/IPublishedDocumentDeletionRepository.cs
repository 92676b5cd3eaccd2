using BririNia.Application.Common.Results;

namespace BririNia.Application.Features.Documents;

public interface IPublishedDocumentDeletionRepository
{
    /// <summary>Stages the removal of an approval document; the caller saves. Gives the storage key of its file, if stored externally.</summary>
    Task<Result<PublishedDocumentDeletion>> DeleteAsync(int id, bool storageAvailable, CancellationToken cancellationToken);
}
