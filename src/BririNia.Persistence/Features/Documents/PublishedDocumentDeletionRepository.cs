/*
 * Prepares deletion of one approval document. It finds the document by id and refuses when the
 * document has a storage key but storage is unavailable. Otherwise it marks the entity for removal
 * in the EF Core context, without saving, and returns the document's storage key for the caller to
 * act on.
 */
using BririNia.Application.Common.Results;
using BririNia.Application.Features.Documents;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BririNia.Persistence.Features.Documents;

/// <summary>
/// EF Core write boundary for published document deletion preparation.
/// </summary>
public sealed partial class PublishedDocumentDeletionRepository(Model.CertContext context, ILogger<PublishedDocumentDeletionRepository> logger) 
    : IPublishedDocumentDeletionRepository
{
    /// <inheritdoc />
    public async Task<Result<PublishedDocumentDeletion>> DeleteAsync(int id, bool storageAvailable, CancellationToken cancellationToken)
    {
        var document = await context.ApprovalDocuments.FindAsync([id], cancellationToken);
        if (document is null)
        {
            return Result.NotFound<PublishedDocumentDeletion>("The requested resource was not found.");
        }

        // Only documents with a storage key are blocked when storage is off, because only they
        // have a stored file to clean up.
        if (!string.IsNullOrEmpty(document.StorageKey) && !storageAvailable)
        {
            return Result.ServiceUnavailable<PublishedDocumentDeletion>("File storage is disabled.");
        }

        // The key is read before Remove; it may be null or empty, and the result then names no
        // stored file.
        var storageKey = document.StorageKey;
        context.ApprovalDocuments.Remove(document);
        LogQueuedApprovalDocumentForDeletionFromApproval(logger, document.Id, document.ApprovalId);
        return Result.Success(new PublishedDocumentDeletion(storageKey));
    }

    [LoggerMessage(EventId = 2028, Level = LogLevel.Information, Message = "Queued approval document {DocumentId} for deletion from approval {ApprovalId}")]
    private static partial void LogQueuedApprovalDocumentForDeletionFromApproval(ILogger logger, int documentId, int? approvalId);
}
