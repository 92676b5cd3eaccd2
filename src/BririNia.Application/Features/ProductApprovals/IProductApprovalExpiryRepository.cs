/*
 * Lists product approvals of one approval type against an expiration date: those expired, and
 * those under revision that are expiring.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalExpiryRepository
{
    Task<List<ProductApprovalDto>> GetExpired(DateTime expirationDate, ApprovalTypeId approvalTypeId, CancellationToken cancellationToken = default);
    Task<List<ProductApprovalDto>> GetUnderRevisionExpiring(DateTime expirationDate, ApprovalTypeId approvalTypeId, CancellationToken cancellationToken = default);
}
