/*
 * Each test seeds the shared project data into a new context and calls the project list query. The
 * tests cover paged rows with manager names and approval counts, filters on project type and
 * inactive manager, sorting, quick search and column filters, paging, CSV export and the plain
 * GetProjectsAsync search. The seed holds three projects: P-40 with control fee 1000, two control
 * approvals and two initial approvals; P-41 with fee 300 and one control approval; and P-42 with
 * no name, comment, manager or fee.
 */
using System.Text;
using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.Projects;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Projects;

public class ProjectListQueryTests
{
    private static CancellationToken Token => TestContext.Current.CancellationToken;

    private static IProjectListQuery Resolve(CertContext dbContext) =>
        TestServiceProviderFactory.Create(dbContext).GetRequiredService<IProjectListQuery>();

    /// <summary>
    /// The context is disposed as soon as the page is returned, so every assertion works on a
    /// result that has already been fully read.
    /// </summary>
    private static async Task<ProjectListPageResultDto> PageAsync(ProjectListPageParams parameters)
    {
        await using var dbContext = await ProjectTestData.SeedAsync(sqlite: true);
        return await Resolve(dbContext).GetProjectsPageAsync(parameters, Token);
    }

    /// <summary>
    /// The default page size of 10 holds all three projects on page 0.
    /// </summary>
    private static ProjectListPageParams Page(int pageIndex = 0, int pageSize = 10) => new() { PageIndex = pageIndex, PageSize = pageSize };

    [Fact]
    public async Task GetProjectsPage_ReturnsTheRowsWithManagerNamesAndApprovalCounts()
    {
        var result = await PageAsync(Page());

        result.TotalCount.ShouldBe(3);
        result.Rows.Select(row => $"{row.Number}|{row.Name}|{row.Comment}|{row.ProjectManagerName}|{row.ControlFee}|{row.ControlProjectApprovals}|{row.InitialProjectApprovals}")
            .ShouldBe(["P-40|Vinduer|Nordvegg|Kari Nord|1000|2|2", "P-41|Dører||Per Sør|300|1|0", "P-42|||||0|0"]);
    }

    [Theory]
    [InlineData(ProjectListType.All, false, "P-40,P-41,P-42")]
    [InlineData(ProjectListType.InitialProjectsOnly, false, "P-40")]
    [InlineData(ProjectListType.ControlProjectsOnly, false, "P-40,P-41")]
    [InlineData(ProjectListType.All, true, "P-41")]
    public async Task GetProjectsPage_KeepsTheRequestedProjectTypeAndInactiveManagers(ProjectListType type, bool inactiveManagerOnly, string expected)
    {
        var result = await PageAsync(Page() with { ProjectType = type, InactiveProjectManagerOnly = inactiveManagerOnly });

        string.Join(",", result.Rows.Select(row => row.Number)).ShouldBe(expected);
    }

    [Theory]
    [InlineData(ProjectListSortField.Number, ListPageSortDirection.Desc, "P-42,P-41,P-40")]
    [InlineData(ProjectListSortField.ControlFee, ListPageSortDirection.Desc, "P-40,P-41,P-42")]
    [InlineData(ProjectListSortField.ProjectManagerName, ListPageSortDirection.Asc, "P-42,P-40,P-41")]
    [InlineData(ProjectListSortField.InitialProjectApprovals, ListPageSortDirection.Asc, "P-41,P-42,P-40")]
    public async Task GetProjectsPage_SortsByTheFieldThenById(ProjectListSortField field, ListPageSortDirection direction, string expected)
    {
        var result = await PageAsync(Page() with { SortField = field, SortDirection = direction });

        string.Join(",", result.Rows.Select(row => row.Number)).ShouldBe(expected);
    }

    [Theory]
    [InlineData("Nord", null, null, null, "P-40")]
    [InlineData("P-4 Sør", null, null, null, "P-41")]
    [InlineData(null, ProjectListFilterField.ControlFee, ListPageFilterOperator.GreaterThan, "500", "P-40")]
    [InlineData(null, ProjectListFilterField.Name, ListPageFilterOperator.IsEmpty, null, "P-42")]
    [InlineData("P-", ProjectListFilterField.ControlProjectApprovals, ListPageFilterOperator.Equals, " 1 ", "P-41")]
    public async Task GetProjectsPage_AppliesTheQuickSearchAndColumnFilters(string? search, ProjectListFilterField? field, ListPageFilterOperator? filterOperator, string? value, string expected)
    {
        List<ProjectListFilter> filters = field is null ? [] : [new ProjectListFilter { Field = field.Value, Operator = filterOperator!.Value, Value = value }];

        var result = await PageAsync(Page() with { Search = search, Filters = filters });

        string.Join(",", result.Rows.Select(row => row.Number)).ShouldBe(expected);
    }

    [Fact]
    public async Task GetProjectsPage_ReturnsTheRequestedPage()
    {
        // PageIndex starts at zero: page 1 of size 2 skips two rows and holds only the third,
        // while TotalCount still counts all three.
        var result = await PageAsync(Page(pageIndex: 1, pageSize: 2));

        (result.TotalCount, result.PageIndex, result.PageSize).ShouldBe((3, 1, 2));
        result.Rows.Single().Number.ShouldBe("P-42");
    }

    [Fact]
    public async Task ExportProjectsCsv_WritesEveryMatchingRowWithTheGridsHeaders()
    {
        await using var dbContext = await ProjectTestData.SeedAsync(sqlite: true);

        // The export ignores paging: page 3 of size 1 would be empty, but every matching row is
        // written. It keeps the project-type filter. The output is semicolon-separated UTF-8 with
        // CRLF line ends, and the leading BOM is trimmed before the lines are split.
        var csv = await Resolve(dbContext).ExportProjectsCsvAsync(Page(pageIndex: 3, pageSize: 1) with { ProjectType = ProjectListType.ControlProjectsOnly }, Token);

        Encoding.UTF8.GetString(csv).TrimStart('\uFEFF').Split("\r\n", StringSplitOptions.RemoveEmptyEntries)
            .ShouldBe(["Nummer;Navn;Kommentar;Prosjektleder;Kostnad;Kontr.;Utarb.", "P-40;Vinduer;Nordvegg;Kari Nord;1000;2;2", "P-41;Dører;;Per Sør;300;1;0"]);
    }

    [Theory]
    [InlineData("*", 0, "P-40,P-41,P-42")]
    [InlineData(null, 0, "P-40,P-41,P-42")]
    [InlineData("*", 1, "P-40")]
    [InlineData("*", 2, "P-40,P-41")]
    [InlineData("Per", 0, "P-41")]
    public async Task GetProjects_FiltersByProjectTypeAndSearch(string? search, int projectType, string expected)
    {
        await using var dbContext = await ProjectTestData.SeedAsync(sqlite: true);

        var projects = await Resolve(dbContext).GetProjectsAsync(search, projectType, Token);

        string.Join(",", projects.Select(project => project.Number)).ShouldBe(expected);
    }
}
