/*
 * Stored file details for one entry; every field may be null.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public sealed record RevisionChecklistEntryFileStorageMetadata(
    string? StorageKey,
    string? FileName,
    string? FileType,
    byte[]? FileData);
