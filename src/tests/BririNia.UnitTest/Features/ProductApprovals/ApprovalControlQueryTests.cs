/*
 * Tests the approval-control query, which lists valid product approvals with their routing
 * findings and a summary of counts. SeedAsync builds six approvals through ProductApprovalSeed.
 * Their names start A to F, so name order matches number order. The approval with status "Ugyldig"
 * is expected to be left out of both rows and totals. Each test takes a freshly seeded SQLite
 * context, disposes it at the end, and resolves IApprovalControlQuery on it.
 */
using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.ProductApprovals.ApprovalControl;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.ProductApprovals;

public class ApprovalControlQueryTests
{
    // Five valid approvals, one per routing finding, and one invalid approval that approval control leaves out.
    private static async Task<CertContext> SeedAsync()
    {
        var dbContext = TestCertContextFactory.CreateSqlite();
        // Hovde is head of research over the officer and the former employee, and Opsahl is head
        // over the project manager. This split in research groups drives the cross-group finding.
        var headOfResearch = ProductApprovalSeed.Employee(dbContext, "Hanne", "Hovde");
        var otherHeadOfResearch = ProductApprovalSeed.Employee(dbContext, "Ole", "Opsahl");
        var officer = ProductApprovalSeed.Employee(dbContext, "Rita", "Rønning", e => e.HeadOfResearch = headOfResearch);
        var former = ProductApprovalSeed.Employee(dbContext, "Frode", "Fjeld", e => { e.HeadOfResearch = headOfResearch; e.FormerEmployee = true; });
        var projectManager = ProductApprovalSeed.Employee(dbContext, "Per", "Prosjekt", e => e.HeadOfResearch = otherHeadOfResearch);
        var project = new Project { Number = "P-1", ProjectManager = projectManager };
        // Status id 2 differs from the valid status the other approvals carry and marks approval F
        // invalid.
        var invalid = new ApprovalStatus { Id = 2, Name = "Ugyldig" };
        // A gets no head of research and no routing mode, and is expected to count as unresolved.
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0001", a => a.Name = "A uavklart");
        // B routes to direct assignees only but has none, so it counts under both
        // DirectAssigneesOnly and DirectWithoutAssignee.
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0002", a => { a.Name = "B direkte"; a.RevisionPortfolioRoutingMode = RevisionPortfolioRoutingMode.DirectAssigneesOnly; });
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0003", a => { a.Name = "C utelatt"; a.HeadOfResearch = headOfResearch; a.RevisionPortfolioRoutingMode = RevisionPortfolioRoutingMode.ExcludedFromPortfolio; });
        // D's revision officer is under Hovde, while its control project's manager is under
        // Opsahl. That mix is the cross research group relation.
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Ekom, "0004", a => { a.Name = "D på tvers"; a.HeadOfResearch = headOfResearch; a.RevisionOfficer = officer; a.ControlProject = project; });
        // E's quality assurer is marked as a former employee.
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0005", a => { a.Name = "E sluttet"; a.HeadOfResearch = headOfResearch; a.QualityAssurer = former; });
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0006", a => { a.Name = "F ugyldig"; a.ApprovalStatus = invalid; });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        return dbContext;
    }

    [Fact]
    public async Task GetPage_ListsTheValidApprovalsWithTheirFindingsAndTheSummary()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = await SeedAsync();
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApprovalControlQuery>();

        // Name descending over the five valid approvals gives E, D, C, B, A. PageIndex 1 with
        // PageSize 2 is the second page: C and B.
        var page = await query.GetPageAsync(new ApprovalControlListPageParams
        {
            PageIndex = 1,
            PageSize = 2,
            SortField = ApprovalControlSortField.Name,
            SortDirection = ListPageSortDirection.Desc
        }, token);
        var summary = await query.GetSummaryAsync(token);

        (page.TotalCount, page.PageIndex, page.PageSize).ShouldBe((5, 1, 2));
        page.Rows.Select(row => row.Name).ShouldBe(["C utelatt", "B direkte"]);
        // Code joins the uppercase type and the number, for example "ENK 0003".
        var excluded = page.Rows[0];
        (excluded.Code, excluded.HeadOfResearchName, excluded.ApprovalStatusName, excluded.RevisionPortfolioRoutingMode)
            .ShouldBe(("ENK 0003", "Hanne Hovde", "Gyldig", RevisionPortfolioRoutingMode.ExcludedFromPortfolio));
        page.Rows[1].DirectRoutingWithoutAssignee.ShouldBeTrue();
        // D has a head of research and a routing mode, so it is not unresolved even though it
        // carries the cross-group finding.
        var cross = (await query.GetPageAsync(new ApprovalControlListPageParams { PageSize = 10, Filter = new() { Issue = ApprovalControlIssue.CrossResearchGroupRelations } }, token)).Rows.Single();
        (cross.Code, cross.RevisionOfficerName, cross.ControlProjectManagerName, cross.HasCrossResearchGroupRelation, cross.IsUnresolved)
            .ShouldBe(("EKOM 0004", "Rita Rønning", "Per Prosjekt", true, false));
        // The page carries the same summary as GetSummaryAsync. B is counted under two findings,
        // so the finding counts add to more than the five valid approvals.
        page.Summary.ShouldBeEquivalentTo(summary);
        (summary.TotalValid, summary.Unresolved, summary.DirectAssigneesOnly, summary.Excluded, summary.DirectWithoutAssignee, summary.FormerEmployeeRelations, summary.CrossResearchGroupRelations)
            .ShouldBe((5, 1, 1, 1, 1, 1, 1));
    }

    /// <summary>
    /// Each issue filter is expected to return exactly one approval. The summary still reports all
    /// 5 valid approvals, so it does not follow the filter.
    /// </summary>
    [Theory]
    [InlineData(ApprovalControlIssue.Unresolved, "A uavklart")]
    [InlineData(ApprovalControlIssue.DirectAssigneesOnly, "B direkte")]
    [InlineData(ApprovalControlIssue.DirectWithoutAssignee, "B direkte")]
    [InlineData(ApprovalControlIssue.Excluded, "C utelatt")]
    [InlineData(ApprovalControlIssue.CrossResearchGroupRelations, "D på tvers")]
    [InlineData(ApprovalControlIssue.FormerEmployeeRelations, "E sluttet")]
    public async Task GetPage_TheIssueFilterPicksTheApprovalsOfEachRoutingFinding(ApprovalControlIssue issue, string expectedName)
    {
        await using var dbContext = await SeedAsync();
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApprovalControlQuery>();

        var page = await query.GetPageAsync(new ApprovalControlListPageParams { PageSize = 10, Filter = new() { Issue = issue } }, TestContext.Current.CancellationToken);

        page.Rows.Select(row => row.Name).ShouldBe([expectedName]);
        page.Summary.TotalValid.ShouldBe(5);
    }

    /// <summary>
    /// "EKOM 0004" sorts before every "ENK" code, and "ENK 0005" sorts last. D is the only approval
    /// with a revision officer and is expected first when that column is sorted descending.
    /// </summary>
    [Theory]
    [InlineData(ApprovalControlSortField.Code, ListPageSortDirection.Asc, "D på tvers")]
    [InlineData(ApprovalControlSortField.Code, ListPageSortDirection.Desc, "E sluttet")]
    [InlineData(ApprovalControlSortField.RoutingMode, ListPageSortDirection.Desc, "C utelatt")]
    [InlineData(ApprovalControlSortField.RevisionOfficer, ListPageSortDirection.Desc, "D på tvers")]
    public async Task GetPage_SortsByTheField(ApprovalControlSortField field, ListPageSortDirection direction, string expectedFirst)
    {
        await using var dbContext = await SeedAsync();
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApprovalControlQuery>();

        var page = await query.GetPageAsync(new ApprovalControlListPageParams { PageSize = 10, SortField = field, SortDirection = direction }, TestContext.Current.CancellationToken);

        page.Rows[0].Name.ShouldBe(expectedFirst);
    }
}
