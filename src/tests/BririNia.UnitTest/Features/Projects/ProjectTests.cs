/*
 * Checks the project feature's queries, mutation checks and repository against data seeded by
 * ProjectTestData. Each test seeds a fresh context, resolves the service it needs through Resolve,
 * which pins the clock to Now, and asserts on the results. Plain lookups run on the default test
 * context. Relationship queries, the create-update-delete round trip and the duplicate-number
 * check run on SQLite.
 */
using BririNia.Application.Features.Projects;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Projects;

public class ProjectTests
{
    /// <summary>
    /// Fixed instant handed to the services; the update test expects a replaced control fee to be
    /// stamped with this UTC date and time.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 4, 15, 10, 30, 0, TimeSpan.Zero);

    private static CancellationToken Token => TestContext.Current.CancellationToken;

    /// <summary>
    /// Each call builds a new provider over the given context and resolves from a fresh scope, so
    /// every service resolved in one test works on the same seeded context.
    /// </summary>
    private static T Resolve<T>(CertContext dbContext) where T : notnull
    {
        var services = new ServiceCollection().AddSingleton<TimeProvider>(new FixedTimeProvider(Now));
        return TestServiceProviderFactory.Build(dbContext, services).CreateScope().ServiceProvider.GetRequiredService<T>();
    }

    [Fact]
    public async Task GetProject_ReturnsTheProjectWithItsManagerAndEarlierControlFees()
    {
        var query = Resolve<IProjectDetailsQuery>(await ProjectTestData.SeedAsync());

        var project = (await query.GetProjectAsync(40, Token)).ShouldNotBeNull();

        (project.Number, project.Name, project.Comment, project.ProjectManagerId, project.ControlFee).ShouldBe(("P-40", "Vinduer", "Nordvegg", (int?)30, (int?)1000));
        var manager = project.ProjectManager.ShouldNotBeNull();
        (manager.FirstName, manager.LastName, manager.Email, manager.UserName, manager.FormerEmployee).ShouldBe(("Kari", "Nord", "kari@example.org", "kari", false));
        // The seeded 800 fee ending in 2024 is the only history row of project 40.
        project.HistoricalControlFees.ShouldNotBeNull().Select(fee => (fee.ProjectId, fee.ControlFee, fee.ValidToDate)).ShouldBe([(40, 800, new DateTime(2024, 1, 1))]);
        (await query.GetProjectAsync(42, Token)).ShouldNotBeNull().ProjectManager.ShouldBeNull();
        (await query.GetProjectAsync(99, Token)).ShouldBeNull();
    }

    /// <summary>
    /// Names combine the type code TG, the approval number and its name. Alfa is both initial and
    /// control approval of project 40, so it appears in both lists and only once under "all".
    /// Project 42 has no approvals.
    /// </summary>
    [Theory]
    [InlineData(40, "control", "TG 10 Alfa,TG 11 Beta")]
    [InlineData(40, "initial", "TG 10 Alfa,TG 12 Gamma")]
    [InlineData(40, "all", "TG 10 Alfa,TG 11 Beta,TG 12 Gamma")]
    [InlineData(41, "all", "TG 13 Delta")]
    [InlineData(42, "all", "")]
    public async Task GetProductApprovalsForProject_ListsTheApprovalsOfTheRequestedRelationship(int projectId, string type, string expected)
    {
        await using var dbContext = await ProjectTestData.SeedAsync(sqlite: true);

        var approvals = await Resolve<IProjectApprovalRelationshipQuery>(dbContext).GetProductApprovalsForProjectAsync(projectId, type, Token);

        string.Join(",", approvals.Select(approval => approval.Name)).ShouldBe(expected);
    }

    [Fact]
    public async Task ApprovalRelationships_PagesCountsAndInitialApprovals()
    {
        await using var dbContext = await ProjectTestData.SeedAsync(sqlite: true);
        var query = Resolve<IProjectApprovalRelationshipQuery>(dbContext);

        // Page 2 with size 2 over the three approvals of project 40 leaves one item, Gamma, while
        // TotalCount still reports all three.
        var secondPage = await query.GetProductApprovalsForProjectPageAsync(40, "all", 2, 2, Token);
        (secondPage.TotalCount, secondPage.Items.Single().Name).ShouldBe((3, "TG 12 Gamma"));
        // The control list of project 40 holds Alfa and Beta, so index 1 is Beta: withdrawn
        // (status 2, "Trukket") and issued on day 11 - 9 = 2.
        var beta = (await query.GetProductApprovalsForProjectPageAsync(40, "control", 1, 5, Token)).Items[1];
        (beta.Id, beta.Status, beta.IssuedDate, beta.ValidToDate).ShouldBe((11, "Trukket", (DateTime?)new DateTime(2024, 2, 2), (DateTime?)new DateTime(2029, 2, 2)));

        (await query.GetInitialProjectApprovalsAsync(40, Token)).Select(approval => approval.Id).ShouldBe([10, 12]);
        // Page 2 with size 1 over the initial approvals 10 and 12 returns 12. The counts below are
        // 2, 2 and 3 because Alfa counts once toward the total.
        var initialPage = await query.GetInitialProjectApprovalsPageAsync(40, 2, 1, Token);
        (initialPage.TotalCount, initialPage.Items.Single().Id).ShouldBe((2, 12));

        (await query.GetProjectApprovalCountsAsync(40, Token)).ShouldBe(new ProjectApprovalCounts(2, 2, 3));
        (await query.GetProjectApprovalCountsAsync(42, Token)).ShouldBe(new ProjectApprovalCounts(0, 0, 0));
    }

    /// <summary>
    /// Excluding project 40 hides its own P-40, so an update that keeps its number is no clash.
    /// Excluding 41 still finds P-40 on project 40.
    /// </summary>
    [Theory]
    [InlineData("P-40", null, true)]
    [InlineData("P-40", 40, false)]
    [InlineData("P-40", 41, true)]
    [InlineData("P-99", null, false)]
    public async Task ProjectNumberExists_IgnoresTheProjectBeingUpdated(string number, int? excludedProjectId, bool exists)
    {
        var facts = Resolve<IProjectMutationFacts>(await ProjectTestData.SeedAsync());

        (await facts.ProjectNumberExistsAsync(number, excludedProjectId, Token)).ShouldBe(exists);
    }

    /// <summary>
    /// Employee 99 does not exist, so no fact is returned.
    /// </summary>
    [Fact]
    public async Task GetProjectManager_TellsWhetherTheEmployeeHasLeft()
    {
        var facts = Resolve<IProjectMutationFacts>(await ProjectTestData.SeedAsync());

        (await facts.GetProjectManagerAsync(30, Token)).ShouldBe(new ProjectManagerFact(false));
        (await facts.GetProjectManagerAsync(31, Token)).ShouldBe(new ProjectManagerFact(true));
        (await facts.GetProjectManagerAsync(99, Token)).ShouldBeNull();
    }

    /// <summary>
    /// Projects 40 and 41 are still named by approvals, 42 by none, and the unknown id 99 is not
    /// deletable.
    /// </summary>
    [Theory]
    [InlineData(40, false)]
    [InlineData(41, false)]
    [InlineData(42, true)]
    [InlineData(99, false)]
    public async Task CanDeleteProject_RefusedWhileAnApprovalNamesItAsInitialOrControlProject(int projectId, bool canDelete)
    {
        var facts = Resolve<IProjectMutationFacts>(await ProjectTestData.SeedAsync());

        (await facts.CanDeleteProjectAsync(projectId, Token)).ShouldBe(canDelete);
    }

    [Fact]
    public async Task CreateUpdateDelete_SavesTheProjectAndKeepsTheControlFeeItReplaces()
    {
        await using var dbContext = await ProjectTestData.SeedAsync(sqlite: true);
        var repository = Resolve<IProjectRepository>(dbContext);

        // Manager 31 is the former employee; the repository still saves the project with him as
        // manager.
        var created = await repository.CreateProjectAsync(new ProjectCreateDto { Number = "P-50", Name = "Tak", ProjectManagerId = 31, ControlFee = 700 }, Token);
        (created.Number, created.Name, created.ProjectManagerId, created.ControlFee).ShouldBe(("P-50", "Tak", (int?)31, (int?)700));

        var project = (await repository.GetProjectForUpdateAsync(created.Id, Token)).ShouldNotBeNull();
        // Changing the fee from 700 to 900 moves 700 into the history, dated Now.UtcDateTime by
        // the fixed clock. The new manager 30 comes back loaded as Kari.
        var updated = await repository.UpdateProjectAsync(project, new ProjectUpdateDto { Number = "P-51", Name = "Tak og vegg", Comment = "Ny", ProjectManagerId = 30, ControlFee = 900 }, Token);

        (updated.Number, updated.Name, updated.Comment, updated.ControlFee, updated.ProjectManager?.FirstName).ShouldBe(("P-51", "Tak og vegg", "Ny", (int?)900, "Kari"));
        updated.HistoricalControlFees.ShouldNotBeNull().Select(fee => (fee.ControlFee, fee.ValidToDate)).ShouldBe([(700, Now.UtcDateTime)]);

        // Delete takes the entity returned by GetProjectForDeleteAsync, and the check afterwards
        // queries the context directly.
        await repository.DeleteProjectAsync((await repository.GetProjectForDeleteAsync(created.Id, Token)).ShouldNotBeNull(), Token);
        (await dbContext.Projects.AnyAsync(value => value.Id == created.Id, Token)).ShouldBeFalse();
        (await repository.GetProjectForDeleteAsync(99, Token)).ShouldBeNull();
    }

    [Fact]
    public async Task CreateProject_WithANumberInUse_IsRefusedByTheDatabase()
    {
        await using var dbContext = await ProjectTestData.SeedAsync(sqlite: true);

        // Runs on SQLite, where saving a second P-40 fails inside the database and surfaces as
        // DbUpdateException.
        await Should.ThrowAsync<DbUpdateException>(
            () => Resolve<IProjectRepository>(dbContext).CreateProjectAsync(new ProjectCreateDto { Number = "P-40" }, Token));
    }

    /// <summary>
    /// A changed fee keeps one history row holding the old fee. An unchanged fee keeps none, and no
    /// old fee keeps none. Clearing the fee saves null and keeps the old one.
    /// </summary>
    [Theory]
    [InlineData(1000, 1200, 1200, 1)]
    [InlineData(1000, 1000, 1000, 0)]
    [InlineData(null, 500, 500, 0)]
    [InlineData(1000, null, null, 1)]
    public async Task UpdateProject_KeepsTheOldControlFeeWhenAnotherFeeOrNoneReplacesIt(int? oldFee, int? newFee, int? savedFee, int keptFees)
    {
        var dbContext = await ProjectTestData.SeedAsync();
        var repository = Resolve<IProjectRepository>(dbContext);
        // Project 42 starts with no fee and no history, so every history row counted here comes
        // from this update.
        var project = (await repository.GetProjectForUpdateAsync(42, Token)).ShouldNotBeNull();
        // Sets the current fee in memory only; the update sees this value as the fee being
        // replaced.
        project.ControlFee = oldFee;

        var updated = await repository.UpdateProjectAsync(project, new ProjectUpdateDto { Number = "P-42", ControlFee = newFee }, Token);

        updated.ControlFee.ShouldBe(savedFee);
        updated.HistoricalControlFees.ShouldNotBeNull().Count.ShouldBe(keptFees);
        // With zero kept rows this passes trivially; otherwise it checks that the kept row holds
        // oldFee, not newFee.
        updated.HistoricalControlFees.ShouldAllBe(fee => fee.ControlFee == oldFee);
    }

    /// <summary>
    /// GetUtcNow always returns the given instant and the local zone is UTC, so local and UTC times
    /// agree.
    /// </summary>
    private sealed class FixedTimeProvider(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;

        public override TimeZoneInfo LocalTimeZone => TimeZoneInfo.Utc;
    }
}
