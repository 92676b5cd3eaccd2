/*
 * The request for one person approval page: index and size, search, status and discipline, one
 * sort field and direction, and any filters.
 */
using BririNia.Application.Common.ListPages;

namespace BririNia.Application.Features.PersonApprovals;

public class PersonApprovalListPageParams
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public string? Search { get; set; }
    public int Status { get; set; }
    public int? DisciplineId { get; set; }
    public PersonApprovalListSortField SortField { get; set; }
    public ListPageSortDirection SortDirection { get; set; }
    /// <summary>
    /// Defaults to an empty list, not null.
    /// </summary>
    public List<PersonApprovalListFilter> Filters { get; set; } = [];
}
