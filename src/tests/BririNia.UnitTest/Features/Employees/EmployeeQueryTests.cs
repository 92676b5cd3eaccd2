/*
 * Tests the employee list, detail, relationship and current-user queries over one seeded graph.
 * SeedAsync builds the graph, saves it, clears tracking and returns a provider on the same
 * context. Most tests run on SQLite; the current-user test uses the default test context. Ids are
 * fixed constants, so theory data can name employees directly, and the expected id lists show
 * which filters each query applies: former employees, role, head of research and search text.
 */
using BririNia.Application.Features.Employees;
using BririNia.Application.Features.Users;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Employees;

public class EmployeeQueryTests
{
    private static CancellationToken Ct => TestContext.Current.CancellationToken;

    /// <summary>
    /// Constants because attribute arguments must be compile-time values; the same ids are set
    /// explicitly on the seeded entities.
    /// </summary>
    private const int Hilde = 10, Per = 11, Ola = 12;

    // Hilde leads research (group Bygg, linked to SINTEF); Per and Ola (a former employee) are project leaders under her.
    // Per manages a control project: one approval (Per is also its approval officer), one product, one follow-up he does.
    private static async Task<IServiceProvider> SeedAsync(CertContext dbContext)
    {
        var seed = new ApprovalSeed();
        var group = new Group { Name = "Bygg" };
        var headOfResearch = new Role { Name = "Forskningsleder" };
        var projectLeader = new Role { Name = "Prosjektleder" };
        // Hilde has no head of research of her own, and only she gets a company, through the
        // CompanyPerson row below.
        var hilde = new Employee { Id = Hilde, FirstName = "Hilde", LastName = "Lund", UserName = "hilde", Email = "hilde@sintef.no", Group = group, EmployeeNumber = 7 };
        var per = new Employee { Id = Per, FirstName = "Per", LastName = "Berg", UserName = "per", Email = "per@sintef.no", Group = group, HeadOfResearch = hilde };
        // Ola is a former employee with no group, which is how the former-employee filters and the
        // group column are checked.
        var ola = new Employee { Id = Ola, FirstName = "Ola", LastName = "Aas", UserName = "ola", Email = "ola@gammel.no", HeadOfResearch = hilde, FormerEmployee = true };
        var approval = seed.ProductApproval("20001", controlProject: new Project { Number = "P1", ProjectManager = per }, approvalOfficer: per);
        var product = new Product { Name = "Takplate", ProductApproval = approval };
        // The approval and its project are reachable from the product, so EF adds them with it.
        dbContext.AddRange(hilde, per, ola, product, headOfResearch, projectLeader);
        dbContext.Add(new CompanyPerson { Company = new Company { Name = "SINTEF" }, Person = hilde });
        dbContext.Add(new FollowUp
        {
            Product = product,
            Type = new FollowUpType { Name = "Inspeksjon" },
            Officer = per,
            Manufacturer = new Company { Name = "Fabrikk AS" },
            PlannedDate = new DateTime(2026, 5, 1)
        });
        // This save gives the roles their ids, which the EmployeeRole rows below set as foreign
        // keys.
        await dbContext.SaveChangesAsync(Ct);
        dbContext.AddRange(
            new EmployeeRole { EmployeeId = Hilde, RoleId = headOfResearch.Id },
            new EmployeeRole { EmployeeId = Per, RoleId = projectLeader.Id },
            new EmployeeRole { EmployeeId = Ola, RoleId = projectLeader.Id });
        await dbContext.SaveChangesAsync(Ct);
        // Clearing the tracker makes the queries load navigations themselves instead of having
        // them filled in from entities still tracked from seeding.
        dbContext.ChangeTracker.Clear();
        return TestServiceProviderFactory.Create(dbContext);
    }

    /// <summary>
    /// Each call creates and seeds a new SQLite context, so every test case starts from its own
    /// data.
    /// </summary>
    private static async Task<IEmployeeListQuery> SeedListQueryAsync() =>
        (await SeedAsync(TestCertContextFactory.CreateSqlite())).GetRequiredService<IEmployeeListQuery>();

    /// <summary>
    /// "*" lists current employees. Search ignores case ("ER" finds Per through Per or Berg) and
    /// reaches e-mail ("gammel" finds Ola). Ola appears only when former employees are included.
    /// </summary>
    [Theory]
    [InlineData("*", false, new[] { Hilde, Per })]
    [InlineData(null, true, new[] { Hilde, Per, Ola })]
    [InlineData("ER", true, new[] { Per })]
    [InlineData("gammel", true, new[] { Ola })]
    [InlineData("gammel", false, new int[0])]
    public async Task GetEmployeeListAsync_SearchesNamesUserNameAndEmailAndLeavesOutFormerEmployeesUnlessAsked(
        string? search, bool includeFormerEmployees, int[] expectedIds)
    {
        var sut = await SeedListQueryAsync();

        // The null-forgiving operator lets the null search case pass through unchanged.
        var result = await sut.GetEmployeeListAsync(search!, includeFormerEmployees, Ct);

        result.Select(employee => employee.Id).Order().ShouldBe(expectedIds);
        // Per's row also carries his role name and his head's id.
        result.Where(employee => employee.Id == Per).ShouldAllBe(employee => employee.Role == "Prosjektleder" && employee.HeadOfResearchId == Hilde);
    }

    /// <summary>
    /// Only project leaders are candidates, so Hilde never appears. Ola is listed before Per, and
    /// filtering by Per as head gives nothing because no one reports to him.
    /// </summary>
    [Theory]
    [InlineData(false, null, new[] { Per })]
    [InlineData(true, null, new[] { Ola, Per })]
    [InlineData(true, Hilde, new[] { Ola, Per })]
    [InlineData(true, Per, new int[0])]
    public async Task GetRevisionOfficerCandidatesAsync_ListsProjectLeadersByName(bool includeFormerEmployees, int? headOfResearchId, int[] expectedIds)
    {
        var sut = await SeedListQueryAsync();

        var result = await sut.GetRevisionOfficerCandidatesAsync(includeFormerEmployees, headOfResearchId, Ct);

        result.Select(employee => employee.Id).ShouldBe(expectedIds);
    }

    [Fact]
    public async Task GetEmployeeListWithCountAsync_CountsWhatEachEmployeeManagesAndDoes()
    {
        var sut = await SeedListQueryAsync();

        // With default options, Ola is left out as a former employee.
        var result = await sut.GetEmployeeListWithCountAsync("*", cancellationToken: Ct);

        result.Select(employee => employee.Id).Order().ShouldBe([Hilde, Per]);
        // Each of Per's counts is 1 except research manager, which is 0; Hilde's count of 2 shows
        // Ola is counted even though he is not in the list.
        var per = result.Single(employee => employee.Id == Per);
        (per.ManagerForProjectCount, per.ManagerForControlProjectCount, per.ManagerForApprovalCount, per.ManagerForProductCount,
            per.OfficerForFollowUpCount, per.OfficerForApprovalCount, per.ResearchManagerForEmployeeCount).ShouldBe((1, 1, 1, 1, 1, 1, 0));
        result.Single(employee => employee.Id == Hilde).ResearchManagerForEmployeeCount.ShouldBe(2);
        (await sut.GetEmployeeListWithCountAsync("nobody", cancellationToken: Ct)).ShouldBeEmpty();
    }

    [Theory]
    [InlineData(true, new[] { Per, Ola })]
    [InlineData(false, new[] { Per })]
    public async Task GetResearchersForHeadOfResearchAsync_ListsTheResearchersWithTheirGroup(bool includeFormerEmployees, int[] expectedIds)
    {
        var sut = await SeedListQueryAsync();

        // Ola is included only when former employees are asked for; Name joins first and last
        // name, and Per's group is Bygg.
        var result = await sut.GetResearchersForHeadOfResearchAsync(Hilde, includeFormerEmployees, Ct);

        result.Select(employee => employee.Id).Order().ShouldBe(expectedIds.Order());
        result.Single(employee => employee.Id == Per).ShouldSatisfyAllConditions(
            per => per.Name.ShouldBe("Per Berg"),
            per => per.Group.ShouldBe("Bygg"));
    }

    [Fact]
    public async Task GetHeadOfResearchAndProjectLeaderLists_ListTheEmployeesInTheRole()
    {
        var sut = await SeedListQueryAsync();

        var heads = await sut.GetHeadOfResearchListAsync("*", false, Ct);
        var leaders = await sut.GetProjectLeaderListAsync("*", false, Ct);
        // The search matches Ola's last name despite case, and the former flag lets him through.
        var formerLeaders = await sut.GetProjectLeaderListAsync("aas", true, Ct);

        var hilde = heads.ShouldHaveSingleItem();
        (hilde.Id, hilde.GroupName, hilde.CompanyName, hilde.UserName).ShouldBe((Hilde, "Bygg", "SINTEF", "hilde"));
        leaders.ShouldHaveSingleItem().Id.ShouldBe(Per);
        formerLeaders.ShouldHaveSingleItem().FormerEmployee.ShouldBe(true);
    }

    [Fact]
    public async Task GetEmployeeAsync_ReturnsTheEmployeeWithGroupHeadOfResearchAndRoles()
    {
        var services = await SeedAsync(TestCertContextFactory.CreateSqlite());
        var sut = services.GetRequiredService<IEmployeeDetailsQuery>();

        var result = await sut.GetEmployeeAsync(Per, Ct);

        result.ShouldNotBeNull();
        (result.UserName, result.Email, result.Group?.Name, result.HeadOfResearch?.FirstName).ShouldBe(("per", "per@sintef.no", "Bygg", "Hilde"));
        // Hilde has no head, so the head's own head is null.
        result.HeadOfResearch!.HeadOfResearch.ShouldBeNull();
        // Only Per's own role row is returned.
        result.EmployeeRoles.ShouldHaveSingleItem().EmployeeId.ShouldBe(Per);
        (await sut.GetEmployeeAsync(99, Ct)).ShouldBeNull();
    }

    [Fact]
    public async Task RelationshipQueries_ListTheApprovalsProductsAndFollowUpsOfAnEmployee()
    {
        var services = await SeedAsync(TestCertContextFactory.CreateSqlite());
        var sut = services.GetRequiredService<IEmployeeRelationshipQuery>();

        var approval = (await sut.GetProductApprovalsForOfficerAsync(Per, Ct)).ShouldHaveSingleItem();
        var product = (await sut.GetProductsForManagerAsync(Per, Ct)).ShouldHaveSingleItem();
        var followUp = (await sut.GetFollowUpsForOfficerAsync(Per, Ct)).ShouldHaveSingleItem();

        (approval.Name, approval.Status, approval.TypeAcronym).ShouldBe(("TG 20001 Produkt 20001", "Gyldig", "TG"));
        (product.Name, product.ApprovalName).ShouldBe(("Takplate", "TG 20001 Produkt 20001"));
        (followUp.ProductName, followUp.TypeName, followUp.ManufacturerName, followUp.ResultName, followUp.PlannedDate)
            .ShouldBe(("Takplate", "Inspeksjon", "Fabrikk AS", null, new DateTime(2026, 5, 1)));
        (await sut.GetFollowUpsForOfficerAsync(Hilde, Ct)).ShouldBeEmpty();
    }

    [Theory]
    [InlineData(Per, "per")]
    [InlineData(Ola, null)]
    [InlineData(99, null)]
    public async Task GetActiveEmployeeByIdAsync_ReturnsOnlyACurrentEmployee(int employeeId, string? expectedUserName)
    {
        // Uses the default test context, not SQLite, unlike the other tests in this class.
        var services = await SeedAsync(TestCertContextFactory.Create());
        var sut = services.GetRequiredService<ICurrentUserEmployeeQuery>();

        var result = await sut.GetActiveEmployeeByIdAsync(employeeId, Ct);

        // When result is null, ?. skips this check, and the next line covers that case.
        result?.UserName.ShouldBe(expectedUserName);
        (result is null).ShouldBe(expectedUserName is null);
    }
}
