/*
 * Returns the ids of approvals eligible for notification at an expiration date.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalNotificationCandidateQuery
{
    Task<IReadOnlyList<int>> GetEligibleApprovalIdsAsync(DateTime expirationDate, CancellationToken cancellationToken = default);
}
