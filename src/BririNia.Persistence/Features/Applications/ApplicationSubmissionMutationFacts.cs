/*
 * Answers read-only questions about application submissions and approvals from the CertContext
 * database. None of these queries loads or tracks full entities, so calling them does not affect
 * pending changes in the context.
 */
using BririNia.Application.Features.Applications;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Applications;

public sealed class ApplicationSubmissionMutationFacts(CertContext context) : IApplicationSubmissionMutationFacts
{
    public Task<ApplicationSubmissionMutationState?> GetStateAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        // Reads only three columns; the result is null when no submission has this id.
        return context.ApplicationSubmissions
            .AsNoTracking()
            .Where(submission => submission.Id == id)
            .Select(submission => new ApplicationSubmissionMutationState(
                submission.Status,
                submission.ProcessedApprovalId,
                submission.ArchivedAt))
            .FirstOrDefaultAsync(cancellationToken);
    }

    public Task<bool> ApprovalExistsAsync(int approvalId, CancellationToken cancellationToken = default)
    {
        // Runs an existence check on the database, so no approval entity is loaded.
        return context.Approvals.AnyAsync(approval => approval.Id == approvalId, cancellationToken);
    }

    public Task<string?> FindProcessedApprovalConflictAsync(
        Guid submissionId,
        int approvalId,
        CancellationToken cancellationToken = default)
    {
        // Excludes the submission itself, so linking the same approval to it again is not reported
        // as a conflict. Returns another submission's number, or null when none uses this
        // approval. With no ordering, which match is returned is not defined.
        return context.ApplicationSubmissions
            .AsNoTracking()
            .Where(submission => submission.ProcessedApprovalId == approvalId && submission.Id != submissionId)
            .Select(submission => submission.SubmissionNumber)
            .FirstOrDefaultAsync(cancellationToken);
    }
}
