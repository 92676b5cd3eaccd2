/*
 * Paging and sort input for the approval control list. A null Filter carries no issue choice, and
 * an unset SortField is Code.
 */
using BririNia.Application.Common.ListPages;

namespace BririNia.Application.Features.ProductApprovals.ApprovalControl;

public class ApprovalControlListPageParams
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public ApprovalControlSortField SortField { get; set; }
    public ListPageSortDirection SortDirection { get; set; }
    public ApprovalControlFilter? Filter { get; set; }
}
