/*
 * Paging, free-text search, sort and filter input for one person list page.
 */
using BririNia.Application.Common.ListPages;

namespace BririNia.Application.Features.Persons;

public class PersonListPageParams
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public string? Search { get; set; }
    /// <summary>
    /// Left unset, this is LastName, the enum's zero value.
    /// </summary>
    public PersonListSortField SortField { get; set; }
    public ListPageSortDirection SortDirection { get; set; }
    public List<PersonListFilter> Filters { get; set; } = [];
}
