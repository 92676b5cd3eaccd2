/*
 * Gives a hint for the next product approval number of an approval type, as text.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalNumberHintQuery
{
    Task<string> GetNextProductApprovalNumberHintAsync(ApprovalTypeId approvalTypeId, CancellationToken cancellationToken);
}
