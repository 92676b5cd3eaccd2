/*
 * Allocates the next product approval number for one approval type and returns it as a string.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ProductApprovals;

public interface IApprovalNumberAllocator
{
    Task<string> AllocateNextProductApprovalNumberAsync(ApprovalTypeId approvalTypeId, CancellationToken cancellationToken);
}
