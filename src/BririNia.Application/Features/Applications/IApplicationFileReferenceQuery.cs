/*
 * Locates stored files of an application within an access scope. It returns one attachment, found
 * by submission id and attachment id, with its path, name and content type, or the storage path of
 * the contract.
 */
namespace BririNia.Application.Features.Applications;

public interface IApplicationFileReferenceQuery
{
    Task<ApplicationFileReference?> GetAttachmentAsync(Guid submissionId, Guid attachmentId, ApplicationReadAccessScope accessScope, CancellationToken cancellationToken = default);

    Task<string?> GetContractPathAsync(Guid id, ApplicationReadAccessScope accessScope, CancellationToken cancellationToken = default);
}

public sealed record ApplicationFileReference(string StoragePath, string FileName, string ContentType);
