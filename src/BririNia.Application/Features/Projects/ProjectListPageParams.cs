/*
 * Input for one project list request, shared by the page query and the CSV export: page position,
 * search text, sort, filters, project type and an inactive-manager flag.
 */
using BririNia.Application.Common.ListPages;

namespace BririNia.Application.Features.Projects;

public record ProjectListPageParams
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public string? Search { get; set; }
    public ProjectListSortField SortField { get; set; }
    public ListPageSortDirection SortDirection { get; set; }
    public List<ProjectListFilter> Filters { get; set; } = [];
    public ProjectListType ProjectType { get; set; }
    public bool InactiveProjectManagerOnly { get; set; }
}
