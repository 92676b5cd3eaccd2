/*
 * The result of IPublishedDocumentQuery.GetAsync: a storage key, inline file bytes, or both.
 * Either may be null.
 */
namespace BririNia.Application.Features.Documents;

public sealed record PublishedDocumentData(string? StorageKey, byte[]? FileData);
