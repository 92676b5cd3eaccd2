/*
 * One page of approval control rows, with total count, page index and size, and a summary that
 * starts as an empty instance.
 */
namespace BririNia.Application.Features.ProductApprovals.ApprovalControl;

public class ApprovalControlListPageDto
{
    public List<ApprovalControlListRowDto> Rows { get; set; } = [];
    public int TotalCount { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public ApprovalControlSummaryDto Summary { get; set; } = new();
}
