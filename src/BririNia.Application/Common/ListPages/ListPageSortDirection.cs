/*
 * Sort order of a list page column: ascending or descending.
 */
namespace BririNia.Application.Common.ListPages;

public enum ListPageSortDirection
{
    Asc,
    Desc
}
