/*
 * Paging, search, status tab, sort and column filters for one company list page request; Filters
 * start as an empty list rather than null.
 */
using BririNia.Application.Common.ListPages;

namespace BririNia.Application.Features.Companies;

public class CompanyListPageParams
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public string? Search { get; set; }
    public bool IncludeInactive { get; set; }
    public CompanyListStatusTab StatusTab { get; set; }
    public CompanyListSortField SortField { get; set; }
    public ListPageSortDirection SortDirection { get; set; }
    public List<CompanyListFilter> Filters { get; set; } = [];
}
