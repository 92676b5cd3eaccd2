/*
 * Looks up the stored path, name and type of files belonging to an application submission. The
 * read access scope is applied before the submission id match, so files of submissions outside the
 * scope are not found.
 */
using BririNia.Application.Features.Applications;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Applications;

public sealed class ApplicationFileReferenceQuery(Model.CertContext context) : IApplicationFileReferenceQuery
{
    /// <summary>
    /// The attachment must belong to this submission. An attachment id under another submission
    /// yields null.
    /// </summary>
    public Task<ApplicationFileReference?> GetAttachmentAsync(Guid submissionId, Guid attachmentId, ApplicationReadAccessScope accessScope, CancellationToken cancellationToken = default) => context.ApplicationSubmissions
        .AsNoTracking()
        .ApplyReadAccessScope(accessScope)
        .Where(submission => submission.Id == submissionId)
        .SelectMany(submission => submission.Attachments)
        .Where(attachment => attachment.Id == attachmentId)
        .Select(attachment => new ApplicationFileReference(
            attachment.StoragePath,
            attachment.FileName,
            attachment.ContentType))
        .FirstOrDefaultAsync(cancellationToken);

    /// <summary>
    /// Null comes back both when the submission is missing or out of scope and when it has no
    /// contract path.
    /// </summary>
    public Task<string?> GetContractPathAsync(Guid id, ApplicationReadAccessScope accessScope, CancellationToken cancellationToken = default) => context.ApplicationSubmissions
        .AsNoTracking()
        .ApplyReadAccessScope(accessScope)
        .Where(submission => submission.Id == id)
        .Select(submission => submission.ContractPdfPath)
        .FirstOrDefaultAsync(cancellationToken);
}
