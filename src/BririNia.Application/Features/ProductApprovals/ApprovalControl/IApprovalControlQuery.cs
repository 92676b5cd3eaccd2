/*
 * Reads the approval control summary on its own, or a page of rows that carries a summary as well.
 */
namespace BririNia.Application.Features.ProductApprovals.ApprovalControl;

public interface IApprovalControlQuery
{
    Task<ApprovalControlSummaryDto> GetSummaryAsync(CancellationToken cancellationToken = default);
    Task<ApprovalControlListPageDto> GetPageAsync(ApprovalControlListPageParams parameters, CancellationToken cancellationToken = default);
}
