/*
 * Drives the person approval list query against one shared four-row seed. The paged method
 * combines status, discipline, quick search, column filters, sorting and zero-based paging, and it
 * reports the total count before paging. The plain method returns its matches ordered by number.
 * Each theory row lists the expected approval numbers in order, so the cases record how each sort
 * field and filter operator behaves on this seed. SeedAsync builds the data, and With sets the
 * dates and the employer.
 */
using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.PersonApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.PersonApprovals;

public class PersonApprovalListQueryTests
{
    [Fact]
    public async Task GetPersonApprovalsPageAsync_FiltersSortsAndPages_WithTheScopeLabels()
    {
        await using var dbContext = await SeedAsync();
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalListQuery>();

        // Status 1, welding, the person search and a non-empty employer leave 00101 and 00102, so
        // TotalCount is 2. Valid-to descending puts 00102 first, and page index 1 of size 1
        // returns the second row, 00101, which shows that the index is zero-based.
        var page = await sut.GetPersonApprovalsPageAsync(new PersonApprovalListPageParams
        {
            Status = 1,
            DisciplineId = dbContext.ApprovalDisciplines.Single(discipline => discipline.Name == "Sveising").Id,
            Search = "Kari",
            Filters = [new PersonApprovalListFilter { Field = PersonApprovalListFilterField.Employer, Operator = ApprovalListFilterOperator.IsNotEmpty }],
            SortField = PersonApprovalListSortField.ValidTo,
            SortDirection = ListPageSortDirection.Desc,
            PageIndex = 1,
            PageSize = 1
        }, TestContext.Current.CancellationToken);

        page.TotalCount.ShouldBe(2);
        page.PageIndex.ShouldBe(1);
        var row = page.Rows.ShouldHaveSingleItem();
        row.Number.ShouldBe("00101");
        row.Employer.ShouldBe("Fjordbygg AS");
        row.Country.ShouldBe("Norge");
        row.Discipline.ShouldBe("Sveising");
        row.Standard.ShouldBe("ISO 9606-1");
        row.Status.ShouldBe("Gyldig");
        // The scope label joins the scope names in name order with a comma and a space.
        row.Scope.ShouldBe("FCAW, MAG");
    }

    /// <summary>
    /// Without SortDirection the order is ascending. Issued runs from the earliest issue, 00103, to
    /// the latest, 00101, and Discipline puts the NDT row 01000 before the welding rows. Rows with
    /// no revoked date come before the one revoked approval, and Missing puts the flagged 01000
    /// first. 01000, which has no scopes, sorts last on Scope, and rows with equal keys appear in
    /// number order.
    /// </summary>
    [Theory]
    [InlineData(PersonApprovalListSortField.Code, "00101 00102 00103 01000")]
    [InlineData(PersonApprovalListSortField.Issued, "00103 00102 01000 00101")]
    [InlineData(PersonApprovalListSortField.ValidTo, "00103 00101 00102 01000")]
    [InlineData(PersonApprovalListSortField.Revised, "00103 00101 01000 00102")]
    [InlineData(PersonApprovalListSortField.Revoked, "00101 00102 01000 00103")]
    [InlineData(PersonApprovalListSortField.Missing, "01000 00101 00102 00103")]
    [InlineData(PersonApprovalListSortField.Scope, "00101 00102 00103 01000")]
    [InlineData(PersonApprovalListSortField.Discipline, "01000 00101 00102 00103")]
    public async Task GetPersonApprovalsPageAsync_SortsByTheColumnsField(PersonApprovalListSortField sortField, string expected)
    {
        await using var dbContext = await SeedAsync();
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalListQuery>();

        var page = await sut.GetPersonApprovalsPageAsync(
            new PersonApprovalListPageParams { SortField = sortField, PageSize = 10 },
            TestContext.Current.CancellationToken);

        string.Join(" ", page.Rows.Select(row => row.Number)).ShouldBe(expected);
    }

    /// <summary>
    /// Is matches only 00101, due on the given date; Before keeps 00103 and OnOrAfter keeps the
    /// rest. Contains on Issued matches the year in every row, and Code Contains '03' hits only
    /// 00103. IsEmpty and IsNotEmpty select the one row without an employer and the one flagged for
    /// missing invoice info.
    /// </summary>
    [Theory]
    [InlineData(PersonApprovalListFilterField.Code, ApprovalListFilterOperator.Contains, "03", "00103")]
    [InlineData(PersonApprovalListFilterField.Employer, ApprovalListFilterOperator.IsEmpty, null, "01000")]
    [InlineData(PersonApprovalListFilterField.Status, ApprovalListFilterOperator.Not, "Gyldig", "00103")]
    [InlineData(PersonApprovalListFilterField.ValidTo, ApprovalListFilterOperator.Is, "2026-06-30", "00101")]
    [InlineData(PersonApprovalListFilterField.ValidTo, ApprovalListFilterOperator.Before, "2026-06-30", "00103")]
    [InlineData(PersonApprovalListFilterField.ValidTo, ApprovalListFilterOperator.OnOrAfter, "2026-06-30", "00101 00102 01000")]
    [InlineData(PersonApprovalListFilterField.Missing, ApprovalListFilterOperator.IsNotEmpty, null, "01000")]
    [InlineData(PersonApprovalListFilterField.Issued, ApprovalListFilterOperator.Contains, "2020", "00101 00102 00103 01000")]
    public async Task GetPersonApprovalsPageAsync_KeepsTheRowsAColumnFilterMatches(
        PersonApprovalListFilterField field,
        ApprovalListFilterOperator filterOperator,
        string? value,
        string expected)
    {
        await using var dbContext = await SeedAsync();
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalListQuery>();

        // This is a single filter with no other criteria, and PageSize 10 fits all four rows, so
        // paging never hides a match.
        var page = await sut.GetPersonApprovalsPageAsync(new PersonApprovalListPageParams
        {
            Filters = [new PersonApprovalListFilter { Field = field, Operator = filterOperator, Value = value }],
            PageSize = 10
        }, TestContext.Current.CancellationToken);

        string.Join(" ", page.Rows.Select(row => row.Number)).ShouldBe(expected);
    }

    /// <summary>
    /// The search is split into tokens that must all match. '010' alone also occurs in 00101, but
    /// the surname token narrows the result to 01000. Lower-case 'fcaw' finding nothing while
    /// 'FCAW' finds 00101 shows that the scope match is case-sensitive in this setup.
    /// </summary>
    [Theory]
    [InlineData("fcaw", "")]
    [InlineData("FCAW", "00101")]
    [InlineData("Hansen 010", "01000")]
    public async Task GetPersonApprovalsPageAsync_QuickSearch_MatchesEveryTokenInTheFieldsOrScopes(string search, string expected)
    {
        await using var dbContext = await SeedAsync();
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalListQuery>();

        var page = await sut.GetPersonApprovalsPageAsync(
            new PersonApprovalListPageParams { Search = search, PageSize = 10 },
            TestContext.Current.CancellationToken);

        string.Join(" ", page.Rows.Select(row => row.Number)).ShouldBe(expected);
        // TotalCount must equal the number of rows returned, including zero when nothing matches.
        page.TotalCount.ShouldBe(page.Rows.Count);
    }

    [Fact]
    public async Task GetPersonApprovalsAsync_ListsTheMatchingApprovalsByNumber()
    {
        await using var dbContext = await SeedAsync();
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalListQuery>();
        var welding = dbContext.ApprovalDisciplines.Single(discipline => discipline.Name == "Sveising").Id;

        // '*' with status 0 and no discipline returns all four, including the invalid 00103, so 0
        // applies no status filter. The employer name search with status 1 and welding drops the
        // invalid 00103 and also 01000, which has no employer.
        var all = await sut.GetPersonApprovalsAsync("*", 0, null, TestContext.Current.CancellationToken);
        var found = await sut.GetPersonApprovalsAsync("Fjordbygg", 1, welding, TestContext.Current.CancellationToken);

        all.Select(row => row.Number).ShouldBe(["00101", "00102", "00103", "01000"]);
        found.Select(row => row.Number).ShouldBe(["00101", "00102"]);
    }

    // 00101 and 00102 (Kari, Fjordbygg, welding by their standard) are valid; 00103 (Ola, Fjordbygg, welding) is invalid;
    // 01000 (Per Hansen, no employer, NDT by its own discipline) is valid with missing invoice info.
    private static async Task<CertContext> SeedAsync()
    {
        var dbContext = TestCertContextFactory.Create();
        await PersonApprovalSeed.ReferenceDataAsync(dbContext);
        var welding = new ApprovalDiscipline { Name = "Sveising" };
        var ndt = new ApprovalDiscipline { Name = "NDT" };
        var standard = new ApprovalStandard { Name = "ISO 9606-1", ApprovalDiscipline = welding };
        var employer = new Company { Name = "Fjordbygg AS" };
        var norway = new Country { Name = "Norge", Code = "NO" };
        var kari = new CertifiedPerson { FirstName = "Kari", LastName = "Nordmann", Country = norway };
        var mag = new Scopes { Name = "MAG" };
        var fcaw = new Scopes { Name = "FCAW" };
        var first = With(PersonApprovalSeed.Approval("00101", kari, standard), employer, issued: "2020-03-01", revised: "2024-01-10", validTo: "2026-06-30");
        var second = With(PersonApprovalSeed.Approval("00102", kari, standard), employer, issued: "2020-02-01", revised: "2025-01-10", validTo: "2027-06-30");
        var third = With(PersonApprovalSeed.Approval("00103", new CertifiedPerson { FirstName = "Ola", LastName = "Berg" }, standard, statusId: 2), employer, issued: "2020-01-01", revised: "2023-01-10", validTo: "2025-06-30");
        third.RevocedDate = new DateTime(2024, 5, 1);
        var fourth = With(PersonApprovalSeed.Approval("01000", new CertifiedPerson { FirstName = "Per", LastName = "Hansen" }), null, issued: "2020-02-15", revised: "2024-06-10", validTo: "2028-06-30");
        fourth.ApprovalDiscipline = ndt;
        fourth.MissingInvoiceInfo = true;
        fourth.MissingInvoiceInfoDate = new DateTime(2025, 1, 1);
        dbContext.AddRange(first, second, third, fourth, mag, fcaw);
        // The first save assigns the ids that the scope join rows below refer to.
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        dbContext.PersonApprovalScopes.AddRange(
            new PersonApprovalScope { PersonApprovalId = first.Id, ScopeId = mag.Id },
            new PersonApprovalScope { PersonApprovalId = first.Id, ScopeId = fcaw.Id },
            new PersonApprovalScope { PersonApprovalId = second.Id, ScopeId = mag.Id },
            new PersonApprovalScope { PersonApprovalId = third.Id, ScopeId = mag.Id });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        // Clearing the tracker makes every query in the tests load from the store rather than
        // reuse the seeded instances.
        dbContext.ChangeTracker.Clear();
        return dbContext;
    }

    /// <summary>
    /// Sets the employer, which may be null, parses the three dates from year-month-day strings,
    /// and returns the same approval so the call can wrap the seed call inline.
    /// </summary>
    private static PersonApproval With(PersonApproval approval, Company? employer, string issued, string revised, string validTo)
    {
        approval.Employer = employer;
        approval.IssuedDate = DateTime.Parse(issued);
        approval.RevisedDate = DateTime.Parse(revised);
        approval.ValidToDate = DateTime.Parse(validTo);
        return approval;
    }
}
