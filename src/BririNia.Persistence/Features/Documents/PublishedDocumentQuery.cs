/*
 * Reads the storage key and inline data of one published document, matched by approval id and
 * exact file name. Only those two columns are projected. It returns null when there is no
 * published match and throws if more than one row matches.
 */
using BririNia.Application.Features.Documents;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Documents;

/// <summary>
/// EF Core read boundary for one published PDF document.
/// </summary>
public sealed class PublishedDocumentQuery(Model.CertContext context)
    : IPublishedDocumentQuery
{
    /// <inheritdoc />
    public async Task<PublishedDocumentData?> GetAsync(int approvalId, string fileName, CancellationToken cancellationToken)
    {
        var document = await context.ApprovalDocuments
            .Where(candidate => candidate.ApprovalId == approvalId && candidate.FileName == fileName && candidate.Publish == true)
            .Select(candidate => new { candidate.FileData, candidate.StorageKey })
            .SingleOrDefaultAsync(cancellationToken);

        // Both values are passed through as stored.
        return document is null ? null : new PublishedDocumentData(document.StorageKey, document.FileData);
    }
}
