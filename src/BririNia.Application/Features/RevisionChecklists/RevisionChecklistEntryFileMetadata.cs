/*
 * An uploaded file's name and type, with an optional storage key and optional bytes.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public sealed record RevisionChecklistEntryFileMetadata(
    string FileName,
    string ContentType,
    string? StorageKey,
    byte[]? FileData);
