/*
 * Each test seeds a new context with seven approvals and several employees, builds services whose
 * clock reads Now, and checks one part of the revision portfolio. The parts are which approvals an
 * access reaches, how a scope selects by ValidTo and renewal dates, the filters and per-row facts,
 * how a missing approval is told apart from an inaccessible one, and the update repository's load,
 * edit, save and reload cycle. Rows are mapped back to their seed keys so that expectations can
 * name approvals rather than ids.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.ProductApprovals;

public class RevisionPortfolioTests
{
    /// <summary>
    /// The scope cases depend on this date, 15 June 2026. The approval that expires on 20 June
    /// falls in the current month, the one on 10 July falls in month plus one, and 1 May is already
    /// past.
    /// </summary>
    private static readonly DateTime Now = new(2026, 6, 15, 9, 0, 0, DateTimeKind.Utc);

    private sealed record Portfolio(CertContext DbContext, Employee HeadOfResearch, Employee LeaderHeadOfResearch, Employee ProjectLeader, Project Project, Dictionary<string, ProductApproval> Approvals);

    // Approvals routed to the portfolio by head of research, officer and control project, one excluded and one invalid.
    private static async Task<Portfolio> SeedAsync()
    {
        var dbContext = TestCertContextFactory.CreateSqlite();
        var headOfResearch = ProductApprovalSeed.Employee(dbContext, "Hanne", "Hovde");
        var leaderHeadOfResearch = ProductApprovalSeed.Employee(dbContext, "Ole", "Opsahl");
        // The project leader's own head of research is the second head. The leader accesses pass
        // that id as ProjectLeaderHeadOfResearchId, which is how they reach the approval headed by
        // that head.
        var projectLeader = ProductApprovalSeed.Employee(dbContext, "Per", "Prosjekt", e => e.HeadOfResearch = leaderHeadOfResearch);
        var other = ProductApprovalSeed.Employee(dbContext, "Kari", "Kvam");
        // The project is managed by the project leader and becomes the control approval's
        // ControlProject, so a leader access reaches that approval through the project.
        var project = new Project { Number = "P-1", ProjectManager = projectLeader };
        // Setting this status in configure replaces the shared valid status, so the approval drops
        // out of every list and its row lookup returns null.
        var invalid = new ApprovalStatus { Id = 2, Name = "Ugyldig" };
        // The seven approvals are: own, headed by the first head, expiring 10 July, with an
        // officer; leaderHor, headed by the leader's head, expiring 20 June, with no officer;
        // officer, assigned to the project leader, expired on 1 May; control, of type EKOM, on the
        // project, expiring in 2028, renewal sent; other, renewal both sent and received;
        // excluded, which is shut out by routing mode; and invalid, which has the non-valid
        // status.
        var approvals = new Dictionary<string, ProductApproval>
        {
            ["own"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0001", a => { a.HeadOfResearch = headOfResearch; a.ValidToDate = new(2026, 7, 10); a.RevisionOfficer = other; a.QualityAssurer = other; }),
            ["leaderHor"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0002", a => { a.HeadOfResearch = leaderHeadOfResearch; a.ValidToDate = new(2026, 6, 20); }),
            ["officer"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0003", a => { a.RevisionOfficer = projectLeader; a.ValidToDate = new(2026, 5, 1); }),
            ["control"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Ekom, "0004", a => { a.ControlProject = project; a.ValidToDate = new(2028, 1, 1); a.RenewalSentDate = new(2026, 3, 1); }),
            ["other"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0005", a => { a.HeadOfResearch = other; a.RenewalSentDate = new(2026, 3, 1); a.RenewalRecvDate = new(2026, 4, 1); }),
            ["excluded"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0006", a => { a.HeadOfResearch = headOfResearch; a.RevisionPortfolioRoutingMode = RevisionPortfolioRoutingMode.ExcludedFromPortfolio; }),
            ["invalid"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0007", a => { a.HeadOfResearch = headOfResearch; a.ApprovalStatus = invalid; }),
        };
        // A single save gives every seeded entity its generated Id before any test reads them.
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        return new Portfolio(dbContext, headOfResearch, leaderHeadOfResearch, projectLeader, project, approvals);
    }

    /// <summary>
    /// The fallback gives an EmployeeId but no read flag, so the "none" case reaches nothing at
    /// all.
    /// </summary>
    private static RevisionPortfolioAccess Access(Portfolio portfolio, string kind) => kind switch
    {
        "all" => new() { CanReadAllPortfolios = true },
        "own" => new() { EmployeeId = portfolio.HeadOfResearch.Id, CanReadOwnResearchPortfolio = true },
        "leader" => new() { EmployeeId = portfolio.ProjectLeader.Id, ProjectLeaderHeadOfResearchId = portfolio.LeaderHeadOfResearch.Id, CanReadProjectLeaderPortfolio = true },
        "own+leader" => new() { EmployeeId = portfolio.ProjectLeader.Id, ProjectLeaderHeadOfResearchId = portfolio.LeaderHeadOfResearch.Id, CanReadOwnResearchPortfolio = true, CanReadProjectLeaderPortfolio = true },
        _ => new() { EmployeeId = portfolio.HeadOfResearch.Id }
    };

    /// <summary>
    /// Single throws when a row's Id matches no seeded approval, so a stray row fails the test
    /// instead of being ignored.
    /// </summary>
    private static string[] Keys(Portfolio portfolio, IEnumerable<ProductApprovalRevisionPortfolioListDto> rows) =>
        rows.Select(row => portfolio.Approvals.Single(pair => pair.Value.Id == row.Id).Key).ToArray();

    [Theory]
    // Ordered by code: EKOM before ENK.
    [InlineData("all", false, new[] { "control", "own", "leaderHor", "officer", "other" })]
    [InlineData("own", false, new[] { "own" })]
    [InlineData("leader", false, new[] { "control", "leaderHor", "officer" })]
    [InlineData("own+leader", false, new[] { "control", "leaderHor", "officer" })]
    [InlineData("none", false, new string[0])]
    [InlineData("leader", true, new[] { "control", "officer" })]
    public async Task GetPortfolio_ListsTheActiveRoutedApprovalsThatTheAccessReaches(string access, bool assignedToCurrentUser, string[] expected)
    {
        var portfolio = await SeedAsync();
        await using var dbContext = portfolio.DbContext;
        var query = ProductApprovalSeed.Services(dbContext, Now).GetRequiredService<IProductApprovalRevisionPortfolioQuery>();

        var rows = await query.GetProductApprovalRevisionPortfolioAsync(
            new ProductApprovalRevisionPortfolioParams { AssignedToCurrentUser = assignedToCurrentUser },
            new RevisionPortfolioQueryScope(Access(portfolio, access)),
            TestContext.Current.CancellationToken);

        Keys(portfolio, rows).ShouldBe(expected);
    }

    [Theory]
    [InlineData(RevisionPortfolioScope.AllActive, new[] { "control", "own", "leaderHor", "officer", "other" })]
    [InlineData(RevisionPortfolioScope.ExpiringInMonthPlusOne, new[] { "own" })]
    [InlineData(RevisionPortfolioScope.ExpiringInCurrentMonth, new[] { "leaderHor" })]
    [InlineData(RevisionPortfolioScope.ExpiringInNext12Months, new[] { "own", "leaderHor" })]
    [InlineData(RevisionPortfolioScope.RenewalSentRenewalDateDue, new[] { "control" })]
    [InlineData(RevisionPortfolioScope.MissingOfficerAssignment, new[] { "control", "leaderHor" })]
    [InlineData(RevisionPortfolioScope.Expired, new[] { "officer" })]
    public async Task GetPortfolio_TheScopeSelectsByValidToAndRenewalDates(RevisionPortfolioScope scope, string[] expected)
    {
        var portfolio = await SeedAsync();
        await using var dbContext = portfolio.DbContext;
        var query = ProductApprovalSeed.Services(dbContext, Now).GetRequiredService<IProductApprovalRevisionPortfolioQuery>();

        var rows = await query.GetProductApprovalRevisionPortfolioAsync(
            new ProductApprovalRevisionPortfolioParams { Scope = scope },
            new RevisionPortfolioQueryScope(Access(portfolio, "all")),
            TestContext.Current.CancellationToken);

        Keys(portfolio, rows).ShouldBe(expected);
    }

    [Fact]
    public async Task GetPortfolio_FiltersAndRows_ShowTheWaitingForResponseRule()
    {
        var token = TestContext.Current.CancellationToken;
        var portfolio = await SeedAsync();
        await using var dbContext = portfolio.DbContext;
        var group = new ProductGroup { Name = "Vinduer" };
        // The group is linked only to control, so the group filter has exactly one match. The
        // approval type filter must then also let EKOM through.
        dbContext.ProductApprovalProductGroups.Add(new ProductApprovalProductGroup { ProductApprovalId = portfolio.Approvals["control"].Id, ProductGroup = group });
        await dbContext.SaveChangesAsync(token);
        var query = ProductApprovalSeed.Services(dbContext, Now).GetRequiredService<IProductApprovalRevisionPortfolioQuery>();
        var all = new RevisionPortfolioQueryScope(Access(portfolio, "all"));

        var byGroupAndType = await query.GetProductApprovalRevisionPortfolioAsync(new() { ProductGroupIds = [group.Id], ApprovalTypeIds = [ApprovalTypeId.Ekom] }, all, token);
        // Filtering by the first head keeps only own. Excluded and invalid share that head but are
        // already dropped by the base rules.
        var byHeadOfResearch = await query.GetProductApprovalRevisionPortfolioAsync(new() { HeadOfResearchId = portfolio.HeadOfResearch.Id }, all, token);
        // A single row is loaded without any access scope. Its Code joins the type code and the
        // number, here "EKOM 0004".
        var control = await query.GetProductApprovalRevisionPortfolioRowAsync(portfolio.Approvals["control"].Id, token);
        var other = await query.GetProductApprovalRevisionPortfolioRowAsync(portfolio.Approvals["other"].Id, token);
        var officer = await query.GetProductApprovalRevisionPortfolioRowAsync(portfolio.Approvals["officer"].Id, token);

        Keys(portfolio, byGroupAndType).ShouldBe(["control"]);
        Keys(portfolio, byHeadOfResearch).ShouldBe(["own"]);
        (control!.Code, control.ControlProjectManagerName, control.IsWaitingForResponse, control.IsExpired).ShouldBe(("EKOM 0004", "Per Prosjekt", true, false));
        (other!.IsWaitingForResponse, officer!.IsWaitingForResponse, officer.IsExpired, officer.RevisionOfficerName).ShouldBe((false, false, true, "Per Prosjekt"));
        (await query.GetProductApprovalRevisionPortfolioRowAsync(portfolio.Approvals["invalid"].Id, token)).ShouldBeNull();
        (await query.GetProductApprovalRevisionPortfolioRowAsync(0, token)).ShouldBeNull();
    }

    [Theory]
    [InlineData("own", "own", true, true)]
    [InlineData("leaderHor", "own", true, false)]
    [InlineData("excluded", "all", false, false)]
    [InlineData("missing", "all", false, false)]
    public async Task GetApprovalAccess_TellsMissingFromInaccessible(string approval, string access, bool exists, bool accessible)
    {
        var portfolio = await SeedAsync();
        await using var dbContext = portfolio.DbContext;
        var query = ProductApprovalSeed.Services(dbContext, Now).GetRequiredService<IProductApprovalRevisionPortfolioQuery>();
        // The key "missing" has no seeded approval, so it falls back to id 999, which matches no
        // row.
        var approvalId = portfolio.Approvals.TryGetValue(approval, out var found) ? found.Id : 999;

        var result = await query.GetRevisionPortfolioApprovalAccessAsync(approvalId, Access(portfolio, access), TestContext.Current.CancellationToken);

        result.ShouldBe(new RevisionPortfolioApprovalAccessResult(exists, accessible));
    }

    [Fact]
    public async Task UpdatePortfolio_LoadsTheFactsSavesAndReturnsTheUpdatedRows()
    {
        var token = TestContext.Current.CancellationToken;
        var portfolio = await SeedAsync();
        await using var dbContext = portfolio.DbContext;
        var leaderRole = new Role { Name = "Prosjektleder" };
        var former = ProductApprovalSeed.Employee(dbContext, "Frode", "Fjeld", e => e.FormerEmployee = true);
        // The former employee is saved first so that its Id is set before the EmployeeRole rows
        // refer to it.
        await dbContext.SaveChangesAsync(token);
        dbContext.EmployeeRoles.AddRange(
            new EmployeeRole { EmployeeId = portfolio.ProjectLeader.Id, Role = leaderRole },
            new EmployeeRole { EmployeeId = former.Id, Role = leaderRole });
        await dbContext.SaveChangesAsync(token);
        var repository = ProductApprovalSeed.Services(dbContext, Now).GetRequiredService<IUpdateProductApprovalRevisionPortfolioRepository>();
        int own = portfolio.Approvals["own"].Id, control = portfolio.Approvals["control"].Id;

        // The id 999 and the first head, who has no role, are passed in as well. The facts keep
        // only existing approvals, and keep only active project leaders mapped to their head of
        // research: the former employee is left out.
        var facts = await repository.LoadFactsAsync([own, control, 999], [portfolio.ProjectLeader.Id, former.Id, portfolio.HeadOfResearch.Id], Access(portfolio, "leader"), token);
        // Edits to these tracked entities are what SaveChangesAsync writes. Nothing is passed to
        // the save call itself.
        var tracked = await repository.LoadTrackedApprovalsAsync([own, control], token);
        tracked[control].RevisionOfficerId = portfolio.ProjectLeader.Id;
        tracked[own].RevisionPortfolioComment = "Fornyes i høst";
        await repository.SaveChangesAsync(token);
        // Rows come back in the requested order, control then own, and the unknown id is skipped.
        var rows = await repository.LoadUpdatedRowsAsync([control, own, 999], token);

        facts.Approvals.Keys.Order().ShouldBe([own, control]);
        facts.Approvals[control].ShouldBe(new ProductApprovalRevisionPortfolioApprovalFact(control, null, RevisionPortfolioRoutingMode.Automatic, null, null, portfolio.Project.Id, 1, null, false, null));
        facts.ActiveRequestedProjectLeaderIds.ShouldBe(new Dictionary<int, int?> { [portfolio.ProjectLeader.Id] = portfolio.LeaderHeadOfResearch.Id });
        facts.ProjectLeaderProjectIds.ShouldBe([portfolio.Project.Id]);
        // Control now shows the project leader as its officer. Own keeps its seeded officer plus
        // the new comment. CanStoreDate accepts 1 January 1753, which is the SQL Server datetime
        // minimum, and rejects the day before it.
        rows.Select(row => (row.Id, row.RevisionOfficerName, row.RevisionPortfolioComment)).ShouldBe([(control, "Per Prosjekt", null), (own, "Kari Kvam", "Fornyes i høst")]);
        (repository.CanStoreDate(new DateTime(1753, 1, 1)), repository.CanStoreDate(new DateTime(1752, 12, 31))).ShouldBe((true, false));
    }
}
