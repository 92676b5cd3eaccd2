/*
 * Reads and changes the review workflow of an application. It covers the state, checks on product
 * group ids and on research leaders, and the metadata, assign, forward, archive and restore steps.
 * Four of the steps return the updated detail, or null.
 */
namespace BririNia.Application.Features.Applications;

public interface IApplicationReviewWorkflowRepository
{
    Task<ApplicationReviewWorkflowState?> GetStateAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns which of the given product group ids exist, so a caller can find the missing ones by
    /// difference.
    /// </summary>
    Task<IReadOnlyList<int>> FindExistingProductGroupIdsAsync(
        IReadOnlyCollection<int> ids,
        CancellationToken cancellationToken = default);

    Task<EligibleApplicationResearchLeader?> GetEligibleResearchLeaderAsync(
        int employeeId,
        CancellationToken cancellationToken = default);

    Task<ApplicationSubmissionDetailDto?> UpdateReviewMetadataAsync(
        Guid id,
        ApplicationReviewMetadataPatchDto patch,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Assignment and the successful forward are separate calls, each with its own timestamp, so
    /// they are stored as two steps.
    /// </summary>
    Task<ApplicationSubmissionDetailDto?> AssignForForwardingAsync(
        Guid id,
        int headOfResearchId,
        DateTime assignedAt,
        CancellationToken cancellationToken = default);

    Task MarkForwardingSucceededAsync(
        Guid id,
        DateTime forwardedAt,
        CancellationToken cancellationToken = default);

    Task<ApplicationSubmissionDetailDto?> ArchiveAsync(
        Guid id,
        int employeeId,
        DateTime archivedAt,
        CancellationToken cancellationToken = default);

    Task<ApplicationSubmissionDetailDto?> RestoreAsync(
        Guid id,
        CancellationToken cancellationToken = default);
}
