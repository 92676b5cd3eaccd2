/*
 * Facts checked before a submission changes. They are its status, processed approval and archive
 * time, whether an approval exists, and a text for an approval that conflicts with the submission,
 * or null.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Applications;

public interface IApplicationSubmissionMutationFacts
{
    Task<ApplicationSubmissionMutationState?> GetStateAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    Task<bool> ApprovalExistsAsync(int approvalId, CancellationToken cancellationToken = default);

    Task<string?> FindProcessedApprovalConflictAsync(
        Guid submissionId,
        int approvalId,
        CancellationToken cancellationToken = default);
}

public sealed record ApplicationSubmissionMutationState(
    ApplicationStatus Status,
    int? ProcessedApprovalId,
    DateTime? ArchivedAt);
