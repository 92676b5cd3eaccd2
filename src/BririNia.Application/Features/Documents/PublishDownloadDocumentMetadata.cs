/*
 * One entry in the file list that IPublishedDocumentMetadataRepository.PublishAsync stages for an
 * approval.
 */
namespace BririNia.Application.Features.Documents;

public sealed record PublishDownloadDocumentMetadata(string FileName, string? StorageKey, byte[]? FileData);
