/*
 * Marks a document as migrated to a storage key, returning an integer.
 */
namespace BririNia.Application.Storage;

public interface IDocumentMigrationOwnershipRepository
{
    Task<int> TryMarkMigratedAsync(int documentId, string storageKey, CancellationToken cancellationToken);
}
