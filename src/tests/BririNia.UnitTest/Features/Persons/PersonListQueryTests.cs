/*
 * Tests the person list query on three seeded people. It covers the paged list with quick search,
 * column filters and sort, the GetPersons lookup with its counts, and the CSV export. Each test
 * seeds a fresh context through SeedAsync and resolves IPersonListQuery from a service provider
 * built on that context. Expected ids in every case come from the seed: 1 is Kari, 2 is Ola and 3
 * is Per. Most tests use the SQLite context; the quick-search theory uses
 * TestCertContextFactory.Create.
 */
using System.Text;
using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.Persons;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Persons;

public class PersonListQueryTests
{
    private static CancellationToken Ct => TestContext.Current.CancellationToken;

    // Kari (Fjordbygg AS, holder contact of two approvals), Ola (two e-mail addresses, no company), Per (an employee).
    private static async Task<IPersonListQuery> SeedAsync(CertContext dbContext)
    {
        var seed = new ApprovalSeed();
        var company = new Company { Name = "Fjordbygg AS", IsActive = true };
        var kari = new Person { Id = 1, FirstName = "Kari", LastName = "Nordmann", Email = "kari@fjordbygg.no", PrivateEmail = "kari@privat.no" };
        // Ola's Email holds two addresses joined by ';'. The HasMultipleValues filter case relies
        // on this, and so does the quoted field in the CSV export.
        var ola = new Person { Id = 2, FirstName = "Ola", LastName = "Hansen", Email = "ola@a.no;ola@b.no" };
        var per = new Employee { Id = 3, FirstName = "Per", LastName = "Berg", UserName = "per", Email = "per@sintef.no" };
        // Per manages this project, and it is the control project of approvals 1 and 3. That gives
        // Per the counts asserted later: 1 project, 1 control project, 2 product approvals and 1
        // product.
        var project = new Project { Number = "P1", ProjectManager = per };
        dbContext.AddRange(kari, ola, per, new CompanyPerson { Company = company, Person = kari });
        // Kari is holder contact of approvals 1 and 2, which gives her ContactCount 2, while Ola
        // and Per have 0. Approval 3 is reached only through its Product and is saved together
        // with it.
        dbContext.AddRange(
            seed.ProductApproval("1", holderContact: kari, controlProject: project),
            seed.ProductApproval("2", holderContact: kari),
            new Product { Name = "Plate", ProductApproval = seed.ProductApproval("3", controlProject: project) });
        await dbContext.SaveChangesAsync(Ct);
        return TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonListQuery>();
    }

    [Fact]
    public async Task GetPersonsListPageAsync_SearchesFiltersSortsAndPages()
    {
        var sut = await SeedAsync(TestCertContextFactory.CreateSqlite());

        // Trace: after trimming, "no" occurs in all three work e-mails, and ContactCount < 5 keeps
        // all three rows, so TotalCount is 3. Sorting FirstName descending gives Per, Ola, Kari.
        // With PageSize 2, PageIndex 1 is the second page, so only Kari is left.
        var result = await sut.GetPersonsListPageAsync(new PersonListPageParams
        {
            Search = " no ",
            Filters = [new PersonListFilter { Field = PersonListFilterField.ContactCount, Operator = ListPageFilterOperator.LessThan, Value = "5" }],
            SortField = PersonListSortField.FirstName,
            SortDirection = ListPageSortDirection.Desc,
            PageIndex = 1,
            PageSize = 2
        }, Ct);

        result.TotalCount.ShouldBe(3);
        result.PageIndex.ShouldBe(1);
        result.PageSize.ShouldBe(2);
        var row = result.Rows.ShouldHaveSingleItem();
        row.FirstName.ShouldBe("Kari");
        row.CompanyName.ShouldBe("Fjordbygg AS");
        row.ContactCount.ShouldBe(2);
    }

    /// <summary>
    /// An unparsable number such as "two" and a whitespace-only text value are expected to leave
    /// every row. CompanyName IsEmpty keeps 2 and 3 because only Kari has a company link.
    /// </summary>
    [Theory]
    [InlineData(PersonListFilterField.FirstName, ListPageFilterOperator.Contains, "ar", new[] { 1 })]
    [InlineData(PersonListFilterField.LastName, ListPageFilterOperator.StartsWith, "Han", new[] { 2 })]
    [InlineData(PersonListFilterField.LastName, ListPageFilterOperator.DoesNotEqual, "Berg", new[] { 1, 2 })]
    [InlineData(PersonListFilterField.Email, ListPageFilterOperator.HasMultipleValues, null, new[] { 2 })]
    [InlineData(PersonListFilterField.Email, ListPageFilterOperator.EndsWith, "sintef.no", new[] { 3 })]
    [InlineData(PersonListFilterField.PrivateEmail, ListPageFilterOperator.IsNotEmpty, null, new[] { 1 })]
    [InlineData(PersonListFilterField.CompanyName, ListPageFilterOperator.IsEmpty, null, new[] { 2, 3 })]
    [InlineData(PersonListFilterField.CompanyName, ListPageFilterOperator.DoesNotContain, "Fjord", new[] { 2, 3 })]
    [InlineData(PersonListFilterField.ContactCount, ListPageFilterOperator.GreaterThanOrEqual, "2", new[] { 1 })]
    [InlineData(PersonListFilterField.ContactCount, ListPageFilterOperator.Equals, "0", new[] { 2, 3 })]
    [InlineData(PersonListFilterField.ContactCount, ListPageFilterOperator.Equals, "two", new[] { 1, 2, 3 })]
    [InlineData(PersonListFilterField.FirstName, ListPageFilterOperator.Contains, "  ", new[] { 1, 2, 3 })]
    public async Task GetPersonsListPageAsync_ColumnFilter_KeepsMatchingRows(
        PersonListFilterField field, ListPageFilterOperator filterOperator, string? value, int[] expectedIds)
    {
        var sut = await SeedAsync(TestCertContextFactory.CreateSqlite());

        var result = await sut.GetPersonsListPageAsync(new PersonListPageParams
        {
            Filters = [new PersonListFilter { Field = field, Operator = filterOperator, Value = value }],
            PageSize = 10
        }, Ct);

        // Ids are ordered before comparing because these cases check which rows match, not their
        // order.
        result.Rows.Select(row => row.Id!.Value).Order().ShouldBe(expectedIds);
    }

    /// <summary>
    /// Ties fall back to ascending Id even when the direction is Desc. For PrivateEmail descending,
    /// Kari comes first and then 2 and 3 in id order. For ContactCount ascending, Ola and Per tie
    /// at 0 (2 before 3), then Kari with 2. For LastName ascending the order is Berg, Hansen,
    /// Nordmann, which gives 3, 2, 1.
    /// </summary>
    [Theory]
    [InlineData(PersonListSortField.LastName, ListPageSortDirection.Asc, new[] { 3, 2, 1 })]
    [InlineData(PersonListSortField.LastName, ListPageSortDirection.Desc, new[] { 1, 2, 3 })]
    [InlineData(PersonListSortField.Email, ListPageSortDirection.Asc, new[] { 1, 2, 3 })]
    [InlineData(PersonListSortField.PrivateEmail, ListPageSortDirection.Desc, new[] { 1, 2, 3 })]
    [InlineData(PersonListSortField.CompanyName, ListPageSortDirection.Desc, new[] { 1, 2, 3 })]
    [InlineData(PersonListSortField.ContactCount, ListPageSortDirection.Asc, new[] { 2, 3, 1 })]
    public async Task GetPersonsListPageAsync_SortField_OrdersRowsWithIdAsTieBreaker(
        PersonListSortField sortField, ListPageSortDirection direction, int[] expectedIds)
    {
        var sut = await SeedAsync(TestCertContextFactory.CreateSqlite());

        var result = await sut.GetPersonsListPageAsync(
            new PersonListPageParams { SortField = sortField, SortDirection = direction, PageSize = 10 },
            Ct);

        result.Rows.Select(row => row.Id!.Value).ShouldBe(expectedIds);
    }

    /// <summary>
    /// Every whitespace-separated token must match some field. "kari fjordbygg" matches Kari
    /// through her name and her company. "privat" matches her private e-mail. "Ola nobody" returns
    /// nothing because "nobody" matches no field of Ola.
    /// </summary>
    [Theory]
    [InlineData("*", new[] { 1, 2, 3 })]
    [InlineData("kari fjordbygg", new[] { 1 })]
    [InlineData("privat", new[] { 1 })]
    [InlineData("Ola nobody", new int[0])]
    public async Task GetPersonsListPageAsync_QuickSearch_MatchesEveryToken(string search, int[] expectedIds)
    {
        var sut = await SeedAsync(TestCertContextFactory.Create());

        var result = await sut.GetPersonsListPageAsync(
            new PersonListPageParams { Search = search, PageSize = 10 },
            Ct);

        result.Rows.Select(row => row.Id!.Value).Order().ShouldBe(expectedIds);
    }

    /// <summary>
    /// The expected orders follow last names (Berg, Hansen, Nordmann). Without includeEmployees,
    /// Per is left out even for a null search. "fjord" reaches Kari only through her company name,
    /// and "er" matches only Per.
    /// </summary>
    [Theory]
    [InlineData(null, false, new[] { 2, 1 })]
    [InlineData("*", true, new[] { 3, 2, 1 })]
    [InlineData("fjord", true, new[] { 1 })]
    [InlineData("er", true, new[] { 3 })]
    public async Task GetPersons_SearchesNamesAndCompanyAndLeavesOutEmployeesUnlessAsked(string? search, bool includeEmployees, int[] expectedIds)
    {
        var sut = await SeedAsync(TestCertContextFactory.CreateSqlite());

        var result = await sut.GetPersons(search, includeEmployees, Ct);

        result.Select(person => person.Id).ShouldBe(expectedIds);
    }

    [Fact]
    public async Task GetPersons_CountsWhatAnEmployeeManagesAndWhatAPersonIsContactFor()
    {
        var sut = await SeedAsync(TestCertContextFactory.CreateSqlite());

        var result = await sut.GetPersons("*", includeEmployees: true, Ct);

        var per = result.Single(person => person.Id == 3);
        (per.Employee, per.ProjectCount, per.ControlProjectCount, per.ProductApprovalCount, per.ProductCount).ShouldBe((true, 1, 1, 2, 1));
        var kari = result.Single(person => person.Id == 1);
        (kari.Employee, kari.ContactCount, kari.CompanyName, kari.ProjectCount).ShouldBe((false, 2, "Fjordbygg AS", 0));
    }

    /// <summary>
    /// The export is expected to ignore PageIndex and PageSize and write every matching row. The
    /// CompanyName IsEmpty filter leaves Ola and Per, and FirstName descending puts Per first.
    /// </summary>
    [Fact]
    public async Task ExportPersonsCsvAsync_WritesHeaderAndEveryRowOfTheListPageWithItsSearchFiltersAndSort()
    {
        var sut = await SeedAsync(TestCertContextFactory.CreateSqlite());

        var csv = await sut.ExportPersonsCsvAsync(new PersonListPageParams
        {
            Search = "*",
            Filters = [new PersonListFilter { Field = PersonListFilterField.CompanyName, Operator = ListPageFilterOperator.IsEmpty }],
            SortField = PersonListSortField.FirstName,
            SortDirection = ListPageSortDirection.Desc,
            PageIndex = 1,
            PageSize = 1
        }, Ct);

        // The first three bytes are the UTF-8 byte order mark; the text is decoded after them.
        csv.Take(3).ShouldBe(Encoding.UTF8.GetPreamble());
        // Fields are separated by ';' and rows end with CRLF. Ola's e-mail contains ';', so it is
        // wrapped in quotes. Missing private e-mail and company become empty fields, and the last
        // column is 0 for both rows.
        Encoding.UTF8.GetString(csv, 3, csv.Length - 3).ShouldBe(
            "Fornavn;Etternavn;E-post arbeid;E-post privat;Firma;Sertifikater\r\n"
            + "Per;Berg;per@sintef.no;;;0\r\n"
            + "Ola;Hansen;\"ola@a.no;ola@b.no\";;;0\r\n");
    }
}
