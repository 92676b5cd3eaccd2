/*
 * Finds an internal file of an application by application id and attachment id within a read
 * scope, giving its storage path, name and content type.
 */
namespace BririNia.Application.Features.Applications.FollowUp;

public interface IApplicationInternalFileQuery
{
    Task<InternalApplicationFileReference?> GetAsync(
        Guid applicationId,
        Guid attachmentId,
        ApplicationReadAccessScope scope,
        CancellationToken cancellationToken);
}

public sealed record InternalApplicationFileReference(string StoragePath, string FileName, string ContentType);
