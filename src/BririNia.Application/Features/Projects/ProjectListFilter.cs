/*
 * Types for a project list query: a filter clause of field, operator and text value, the sortable
 * columns, and which kind of project to list.
 */
using BririNia.Application.Common.ListPages;

namespace BririNia.Application.Features.Projects;

public class ProjectListFilter
{
    public ProjectListFilterField Field { get; set; }
    public ListPageFilterOperator Operator { get; set; }
    public string? Value { get; set; }
}

public enum ProjectListFilterField
{
    Number,
    Name,
    Comment,
    ProjectManagerName,
    ControlFee,
    ControlProjectApprovals,
    InitialProjectApprovals
}

/// <summary>
/// Same seven columns in the same order as the filter fields.
/// </summary>
public enum ProjectListSortField
{
    Number,
    Name,
    Comment,
    ProjectManagerName,
    ControlFee,
    ControlProjectApprovals,
    InitialProjectApprovals
}

public enum ProjectListType
{
    All,
    InitialProjectsOnly,
    ControlProjectsOnly
}
