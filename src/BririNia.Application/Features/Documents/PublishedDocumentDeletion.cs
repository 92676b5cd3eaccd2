/*
 * A record that wraps one nullable storage key of a published document.
 */
namespace BririNia.Application.Features.Documents;

public sealed record PublishedDocumentDeletion(string? StorageKey);
