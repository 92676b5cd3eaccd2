/*
 * Reads projects from the EF Core context and shapes them into ProjectListDto rows, each carrying
 * counts of its approvals and product approvals that are computed inside the same query.
 * GetProjectsAsync returns one complete filtered list in a single query. GetProjectsPageAsync
 * builds its query in a fixed order: project type and manager filters, projection, quick search,
 * column filters, then count, sort and page. ExportProjectsCsvAsync reuses that paged path with
 * one page wide enough for every row and formats the result with the static column set. Every step
 * composes an IQueryable, so the database is only hit at CountAsync or ToListAsync.
 */
using System.Globalization;
using System.Linq.Expressions;
using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.Projects;
using BririNia.Domain.Model;
using BririNia.Persistence.DataAccess.Common.ListPages;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Projects;

public sealed class ProjectListQuery(CertContext dbContext) : IProjectListQuery
{
    /// <summary>
    /// Each export column pairs a key, a header text and a value selector; numbers are formatted
    /// with the invariant culture so the decimal separator does not follow the server culture, and
    /// a null number yields a null cell value.
    /// </summary>
    private static readonly IReadOnlyCollection<ListPageCsvExportColumn<ProjectListDto>> CsvColumns =
    [
        new("number", "Nummer", project => project.Number),
        new("name", "Navn", project => project.Name),
        new("comment", "Kommentar", project => project.Comment),
        new("projectManagerName", "Prosjektleder", project => project.ProjectManagerName),
        new("controlFee", "Kostnad", project => project.ControlFee?.ToString(CultureInfo.InvariantCulture)),
        new("controlProjectApprovals", "Kontr.", project => project.ControlProjectApprovals?.ToString(CultureInfo.InvariantCulture)),
        new("initialProjectApprovals", "Utarb.", project => project.InitialProjectApprovals?.ToString(CultureInfo.InvariantCulture)),
    ];

    public async Task<List<ProjectListDto>> GetProjectsAsync(string? search, int projectType, CancellationToken cancellationToken)
    {
        // "*" is treated the same as no search; with an empty string, Contains("") is true for
        // every value, so the last Where keeps all rows.
        if (search is null || string.Equals(search, "*", StringComparison.Ordinal))
        {
            search = "";
        }

        // projectType is compared as an int, so any value other than the two listed types makes
        // both Where clauses true and leaves the list unfiltered by type. The search Where runs
        // after the projection, so it matches the composed manager name: FirstName "Ola" and
        // LastName "Nordmann" give "Ola Nordmann", which matches the search "a N".
        return await dbContext.Projects
            .Where(p => projectType != (int)ProjectListType.InitialProjectsOnly || dbContext.Approvals.Any(a => a.InitialProjectId == p.Id))
            .Where(p => projectType != (int)ProjectListType.ControlProjectsOnly || dbContext.ProductApprovals.Any(a => a.ControlProjectId == p.Id))
            .Select(p => new ProjectListDto
            {
                Id = p.Id,
                Number = p.Number,
                Name = p.Name ?? "",
                ProjectManagerId = p.ProjectManagerId,
                ProjectManagerName = p.ProjectManager != null ? (p.ProjectManager.FirstName ?? "") + " " + (p.ProjectManager.LastName ?? "") : "",
                ControlFee = p.ControlFee,
                Comment = p.Comment ?? "",
                ControlProjectApprovals = dbContext.ProductApprovals.Count(a => a.ControlProjectId == p.Id),
                InitialProjectApprovals = dbContext.Approvals.Count(a => a.InitialProjectId == p.Id),
            })
            .Where(p => (p.Number ?? "").Contains(search) || (p.Name ?? "").Contains(search) || (p.ProjectManagerName ?? "").Contains(search))
            .OrderBy(x => x.Number)
            .ToListAsync(cancellationToken);
    }

    public async Task<ProjectListPageResultDto> GetProjectsPageAsync(ProjectListPageParams parameters, CancellationToken cancellationToken = default)
    {
        var pageIndex = parameters.PageIndex;
        var pageSize = parameters.PageSize;
        // Search and filter values are normalized once here, so the builder steps below only ever
        // see normalized input.
        var search = ListPageQueryHelpers.NormalizeSearch(parameters.Search);
        var sortDescending = parameters.SortDirection == ListPageSortDirection.Desc;
        var filters = NormalizeProjectListFilters(parameters.Filters);

        var query = BuildProjectListPageQuery(parameters.ProjectType, parameters.InactiveProjectManagerOnly);
        query = ApplyProjectQuickSearch(query, search);
        query = ApplyProjectColumnFilters(query, filters);

        // The count runs after every filter but before sort, Skip and Take, so TotalCount is the
        // number of matching rows, not the size of the returned page.
        var totalCount = await query.CountAsync(cancellationToken);
        // Pages are zero-based: pageIndex 2 with pageSize 25 skips 50 rows and returns rows 51 to
        // 75.
        var rows = await ApplyProjectSort(query, parameters.SortField, sortDescending)
            .Skip(pageIndex * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        return new ProjectListPageResultDto
        {
            Rows = rows,
            TotalCount = totalCount,
            PageIndex = pageIndex,
            PageSize = pageSize,
        };
    }

    public async Task<byte[]> ExportProjectsCsvAsync(ProjectListPageParams parameters, CancellationToken cancellationToken = default)
    {
        // PageIndex 0 makes Skip(0), and Take(int.MaxValue) admits every row, while search,
        // filters and sort still come from the caller, so the export holds the same rows in the
        // same order as the list.
        var pageParameters = parameters with { PageIndex = 0, PageSize = int.MaxValue };
        var result = await GetProjectsPageAsync(pageParameters, cancellationToken);
        return ListPageCsvExporter.BuildCsv(result.Rows, CsvColumns);
    }

    private IQueryable<ProjectListDto> BuildProjectListPageQuery(ProjectListType projectType, bool inactiveProjectManagerOnly)
    {
        // The rows are only read and projected, so change tracking is switched off.
        var query = dbContext.Projects.AsNoTracking();

        // Any project type other than the two listed leaves the query unfiltered.
        query = projectType switch
        {
            ProjectListType.InitialProjectsOnly => query.Where(project =>
                dbContext.Approvals.Any(approval => approval.InitialProjectId == project.Id)),
            ProjectListType.ControlProjectsOnly => query.Where(project =>
                dbContext.ProductApprovals.Any(approval => approval.ControlProjectId == project.Id)),
            _ => query,
        };

        if (inactiveProjectManagerOnly)
        {
            // The null check excludes projects that have no manager, so they never appear in this
            // view.
            query = query.Where(project => project.ProjectManager != null && project.ProjectManager.FormerEmployee == true);
        }

        // This is the same projection as in GetProjectsAsync. A missing name part becomes empty,
        // so a manager with only FirstName "Kari" yields "Kari " with a trailing space, and a
        // project without a manager yields "".
        return query.Select(p => new ProjectListDto
        {
            Id = p.Id,
            Number = p.Number,
            Name = p.Name ?? "",
            ProjectManagerId = p.ProjectManagerId,
            ProjectManagerName = p.ProjectManager != null
                ? (p.ProjectManager.FirstName ?? "") + " " + (p.ProjectManager.LastName ?? "")
                : "",
            ControlFee = p.ControlFee,
            Comment = p.Comment ?? "",
            ControlProjectApprovals = dbContext.ProductApprovals.Count(a => a.ControlProjectId == p.Id),
            InitialProjectApprovals = dbContext.Approvals.Count(a => a.InitialProjectId == p.Id),
        });
    }

    /// <summary>
    /// Only Value is normalized; Field and Operator are copied unchanged into a new list, and the
    /// caller's list is left untouched.
    /// </summary>
    private static List<ProjectListFilter> NormalizeProjectListFilters(List<ProjectListFilter> filters) =>
        filters.Select(filter => new ProjectListFilter
        {
            Field = filter.Field,
            Operator = filter.Operator,
            Value = ListPageQueryHelpers.NormalizeFilterValue(filter.Value),
        }).ToList();

    private static IQueryable<ProjectListDto> ApplyProjectQuickSearch(IQueryable<ProjectListDto> query, string? search)
    {
        // Each token adds its own Where, so tokens are combined with AND. For tokens "12" and
        // "Oslo", a row is kept only if some field contains "12" and some field, not necessarily
        // the same one, contains "Oslo".
        var tokens = ListPageQueryHelpers.SplitSearchTokens(search);

        foreach (var token in tokens)
        {
            query = query.Where(project =>
                project.Number.Contains(token)
                || (project.Name != null && project.Name.Contains(token))
                || (project.Comment != null && project.Comment.Contains(token))
                || (project.ProjectManagerName != null && project.ProjectManagerName.Contains(token)));
        }

        return query;
    }

    private static IQueryable<ProjectListDto> ApplyProjectColumnFilters(
        IQueryable<ProjectListDto> query,
        IReadOnlyCollection<ProjectListFilter> filters)
    {
        foreach (var filter in filters)
        {
            // Filters are also combined with AND, and a filter with a field not listed here is
            // ignored. Text columns go through ApplyTextFilter and numeric columns through
            // ApplyNumberFilter, each with its own selector.
            query = filter.Field switch
            {
                ProjectListFilterField.Number => ListPageQueryHelpers.ApplyTextFilter(query, filter.Operator, filter.Value, project => project.Number),
                ProjectListFilterField.Name => ListPageQueryHelpers.ApplyTextFilter(query, filter.Operator, filter.Value, project => project.Name),
                ProjectListFilterField.Comment => ListPageQueryHelpers.ApplyTextFilter(query, filter.Operator, filter.Value, project => project.Comment),
                ProjectListFilterField.ProjectManagerName => ListPageQueryHelpers.ApplyTextFilter(query, filter.Operator, filter.Value, project => project.ProjectManagerName),
                ProjectListFilterField.ControlFee => ListPageQueryHelpers.ApplyNumberFilter(query, filter.Operator, filter.Value, project => project.ControlFee),
                ProjectListFilterField.ControlProjectApprovals => ListPageQueryHelpers.ApplyNumberFilter(query, filter.Operator, filter.Value, project => project.ControlProjectApprovals),
                ProjectListFilterField.InitialProjectApprovals => ListPageQueryHelpers.ApplyNumberFilter(query, filter.Operator, filter.Value, project => project.InitialProjectApprovals),
                _ => query,
            };
        }

        return query;
    }

    /// <summary>
    /// Nulls are replaced by "" or 0 before sorting, so a missing value sorts together with an
    /// empty or zero one. Project Id is passed as a further key on every branch. An unlisted sort
    /// field falls back to sorting by Number.
    /// </summary>
    private static IOrderedQueryable<ProjectListDto> ApplyProjectSort(IQueryable<ProjectListDto> query, ProjectListSortField sortField, bool sortDescending) =>
        sortField switch
        {
            ProjectListSortField.Name => ListPageQueryHelpers.ApplySort(query, project => project.Name ?? string.Empty, sortDescending, project => project.Id),
            ProjectListSortField.Comment => ListPageQueryHelpers.ApplySort(query, project => project.Comment ?? string.Empty, sortDescending, project => project.Id),
            ProjectListSortField.ProjectManagerName => ListPageQueryHelpers.ApplySort(query, project => project.ProjectManagerName ?? string.Empty, sortDescending, project => project.Id),
            ProjectListSortField.ControlFee => ListPageQueryHelpers.ApplySort(query, project => project.ControlFee ?? 0, sortDescending, project => project.Id),
            ProjectListSortField.ControlProjectApprovals => ListPageQueryHelpers.ApplySort(query, project => project.ControlProjectApprovals ?? 0, sortDescending, project => project.Id),
            ProjectListSortField.InitialProjectApprovals => ListPageQueryHelpers.ApplySort(query, project => project.InitialProjectApprovals ?? 0, sortDescending, project => project.Id),
            _ => ListPageQueryHelpers.ApplySort(query, project => project.Number, sortDescending, project => project.Id),
        };
}
