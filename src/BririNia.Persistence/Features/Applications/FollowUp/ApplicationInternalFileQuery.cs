/*
 * Resolves one internal attachment to its storage path, file name and content type, returning null
 * unless it belongs to the given application and that application passes the caller's read-access
 * scope.
 */
using BririNia.Application.Features.Applications;
using BririNia.Application.Features.Applications.FollowUp;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Applications.FollowUp;

public sealed class ApplicationInternalFileQuery
    : IApplicationInternalFileQuery
{
    private readonly CertContext _context;

    public ApplicationInternalFileQuery(CertContext context)
    {
        _context = context;
    }

    public Task<InternalApplicationFileReference?> GetAsync(
        Guid applicationId,
        Guid attachmentId,
        ApplicationReadAccessScope scope,
        CancellationToken cancellationToken)
    {
        // The scope check is a subquery in the same database query, so an out-of-scope or
        // mismatched attachment yields null, not an error; SingleOrDefaultAsync throws if several
        // rows match.
        return _context.ApplicationInternalAttachments
            .AsNoTracking()
            .Where(file =>
                file.Id == attachmentId &&
                file.ApplicationSubmissionId == applicationId &&
                _context.ApplicationSubmissions
                    .ApplyReadAccessScope(scope)
                    .Any(submission => submission.Id == file.ApplicationSubmissionId))
            .Select(file => new InternalApplicationFileReference(
                file.StoragePath,
                file.FileName,
                file.ContentType))
            .SingleOrDefaultAsync(cancellationToken);
    }
}
