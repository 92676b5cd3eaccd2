/*
 * Claims a legacy document for migration by giving it a storage key in one conditional database
 * update.
 */
using BririNia.Application.Storage;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.DataAccess;

/// <summary>EF Core ownership claim for one-time legacy file migration.</summary>
public sealed class DocumentMigrationOwnershipRepository(CertContext dbContext) : IDocumentMigrationOwnershipRepository
{
    public async Task<int> TryMarkMigratedAsync(
        int documentId,
        string storageKey,
        CancellationToken cancellationToken)
    {
        // Returns the affected row count: 1 if this call claimed the document, 0 if the id is
        // unknown, already has a key, or holds no file data.
        return await dbContext.Set<Document>()
            .Where(document => document.Id == documentId
                && document.StorageKey == null
                && document.FileData != null)
            .ExecuteUpdateAsync(
                setters => setters.SetProperty(document => document.StorageKey, storageKey),
                cancellationToken
            );
    }
}
