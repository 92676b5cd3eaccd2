/*
 * Checks the company read model and the products-by-producer query against three companies seeded
 * into a new SQLite context for each test. SeedAsync writes the rows and returns a service
 * provider built on that context, and SeedQueryAsync resolves ICompanyReadModel from it. Each test
 * then calls one or more read methods and compares ids, counts and texts with the seeded data. The
 * theories cover status tabs, quick search, column filters, sort fields and the search lists that
 * match on name or org number. The facts cover the list summary, the CSV export, the detail lookup
 * and which address a company shows.
 */
using System.Text;
using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.Companies;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Companies;

public class CompanyQueryTests
{
    /// <summary>
    /// Token of the running xUnit test, passed to every query so that a cancelled run stops them.
    /// </summary>
    private static CancellationToken Ct => TestContext.Current.CancellationToken;

    /// <summary>
    /// Ids given to the three seeded companies, used both in the seed and as the expected row ids.
    /// </summary>
    private const int Fjordbygg = 1, Takgruppen = 2, GamleBygg = 3;

    // Fjordbygg (active: a Norwegian address, one valid and one expired approval, a product, a contact),
    // Takgruppen (active, a Swedish invoice address and nothing else) and Gamle Bygg (inactive).
    private static async Task<IServiceProvider> SeedAsync(CertContext dbContext)
    {
        var seed = new ApprovalSeed();
        var norway = new Country { Name = "Norge", Code = "NO" };
        var sweden = new Country { Name = "Sverige", Code = "SE" };
        // Kept in a variable so that both approvals, the product and the contact point at the same
        // tracked company.
        var fjordbygg = new Company { Id = Fjordbygg, Name = "Fjordbygg AS", OrgNumber = "911", Email = "post@fjordbygg.no", IsActive = true };
        // Valid until 2099, so it counts as valid. The product below refers to it, which makes it
        // that product's approval.
        var valid = seed.ProductApproval("20001", holder: fjordbygg, validTo: new DateTime(2099, 1, 1));
        dbContext.AddRange(
            fjordbygg,
            new Company { Id = Takgruppen, Name = "Takgruppen AS", OrgNumber = "922", IsActive = true },
            new Company { Id = GamleBygg, Name = "Gamle Bygg AS", OrgNumber = "933", IsActive = false },
            new Address { CompanyId = Fjordbygg, AddressTypeId = 1, Address1 = "Kaia 1", City = "Bergen", Country = norway },
            new Address { CompanyId = Takgruppen, AddressTypeId = 1, Address1 = "Uten land" },
            new Address { CompanyId = Takgruppen, AddressTypeId = 3, Address1 = "Box 7", Country = sweden },
            seed.ProductApproval("19999", holder: fjordbygg, validTo: new DateTime(2000, 1, 1)),
            new ProductCompany { Company = fjordbygg, Product = new Product { Name = "Takplate", ProductApproval = valid } },
            new CompanyPerson { Company = fjordbygg, Email = "kari@fjordbygg.no", Person = new Person { FirstName = "Kari", LastName = "Nordmann", Mobile = "900" } });
        // Saved before the provider is built, so the queries read rows that are already written.
        await dbContext.SaveChangesAsync(Ct);
        return TestServiceProviderFactory.Create(dbContext);
    }

    /// <summary>
    /// Each call makes a new SQLite context, so no test sees rows written by another test.
    /// </summary>
    private static async Task<ICompanyReadModel> SeedQueryAsync() =>
        (await SeedAsync(TestCertContextFactory.CreateSqlite())).GetRequiredService<ICompanyReadModel>();

    [Fact]
    public async Task GetCompaniesListPageAsync_ListsActiveCompaniesWithCountsAndSummary()
    {
        var sut = await SeedQueryAsync();

        var result = await sut.GetCompaniesListPageAsync(new CompanyListPageParams { PageSize = 10 }, Ct);

        // Only the two active companies count toward TotalCount, and inactive Gamle Bygg appears
        // only as the inactive count. Takgruppen has no approvals, products or contacts, which
        // makes it the one active company without relations.
        result.TotalCount.ShouldBe(2);
        (result.Summary.ActiveCount, result.Summary.InactiveCount, result.Summary.ActiveWithoutRelationsCount).ShouldBe((2, 1, 1));
        result.Rows.Select(row => (row.Id, row.Country)).ShouldBe([(Fjordbygg, "Norge"), (Takgruppen, "Sverige (f)")]);
        // Fjordbygg holds the expired and the valid approval, so ApprovalCount is 2 but
        // ValidApprovalCount is 1.
        var fjordbygg = result.Rows[0];
        (fjordbygg.ApprovalCount, fjordbygg.ValidApprovalCount, fjordbygg.ProductCount, fjordbygg.ContactCount).ShouldBe((2, 1, 1, 1));
        (await sut.GetCompaniesForListPageAsync(cancellationToken: Ct))
            .Select(row => row.Id).ShouldBe([Fjordbygg, Takgruppen]);
    }

    /// <summary>
    /// Order() is applied because this test asserts which companies are listed, not their order.
    /// </summary>
    [Fact]
    public async Task GetCompaniesForListPageAsync_IncludeInactive_ListsTheInactiveCompaniesToo()
    {
        var sut = await SeedQueryAsync();

        (await sut.GetCompaniesForListPageAsync(includeInactive: true, cancellationToken: Ct))
            .Select(row => row.Id).Order().ShouldBe([Fjordbygg, Takgruppen, GamleBygg]);
    }

    /// <summary>
    /// Unused keeps only the active company without relations. "AS 91" is expected to match
    /// Fjordbygg; it spans the end of the name "Fjordbygg AS" and the start of the org number
    /// "911". "Fjord" under Deleted finds nothing, because the search only narrows the chosen tab.
    /// </summary>
    [Theory]
    [InlineData(CompanyListStatusTab.Active, null, new[] { Fjordbygg, Takgruppen })]
    [InlineData(CompanyListStatusTab.Deleted, null, new[] { GamleBygg })]
    [InlineData(CompanyListStatusTab.Unused, null, new[] { Takgruppen })]
    [InlineData(CompanyListStatusTab.Active, "Sverige", new[] { Takgruppen })]
    [InlineData(CompanyListStatusTab.Active, "AS 91", new[] { Fjordbygg })]
    [InlineData(CompanyListStatusTab.Deleted, "Fjord", new int[0])]
    public async Task GetCompaniesListPageAsync_StatusTabAndQuickSearch_KeepTheirCompanies(
        CompanyListStatusTab statusTab, string? search, int[] expectedIds)
    {
        var sut = await SeedQueryAsync();

        var result = await sut.GetCompaniesListPageAsync(
            new CompanyListPageParams { StatusTab = statusTab, Search = search, PageSize = 10 },
            Ct);

        result.Rows.Select(row => row.Id).ShouldBe(expectedIds);
        // The summary stays at two active companies whatever tab or search is chosen.
        result.Summary.ActiveCount.ShouldBe(2);
    }

    /// <summary>
    /// With no direction given, sorting is ascending. By ContactCount, Takgruppen (0) comes before
    /// Fjordbygg (1), and by Country, "Norge" comes before "Sverige (f)". IsNotEmpty needs no
    /// value, and GreaterThan "-1" keeps every active row, so those two cases test only the sort.
    /// </summary>
    [Theory]
    [InlineData(CompanyListFilterField.Name, ListPageFilterOperator.StartsWith, "Tak", CompanyListSortField.Name, new[] { Takgruppen })]
    [InlineData(CompanyListFilterField.Country, ListPageFilterOperator.Equals, "Norge", CompanyListSortField.Name, new[] { Fjordbygg })]
    [InlineData(CompanyListFilterField.ValidApprovalCount, ListPageFilterOperator.Equals, "1", CompanyListSortField.Name, new[] { Fjordbygg })]
    [InlineData(CompanyListFilterField.ProductCount, ListPageFilterOperator.LessThanOrEqual, "0", CompanyListSortField.Name, new[] { Takgruppen })]
    [InlineData(CompanyListFilterField.OrgNumber, ListPageFilterOperator.IsNotEmpty, null, CompanyListSortField.ContactCount, new[] { Takgruppen, Fjordbygg })]
    [InlineData(CompanyListFilterField.ApprovalCount, ListPageFilterOperator.GreaterThan, "-1", CompanyListSortField.Country, new[] { Fjordbygg, Takgruppen })]
    public async Task GetCompaniesListPageAsync_ColumnFilterAndSortField_KeepAndOrderRows(
        CompanyListFilterField field, ListPageFilterOperator filterOperator, string? value, CompanyListSortField sortField, int[] expectedIds)
    {
        var sut = await SeedQueryAsync();

        var result = await sut.GetCompaniesListPageAsync(new CompanyListPageParams
        {
            Filters = [new CompanyListFilter { Field = field, Operator = filterOperator, Value = value }],
            SortField = sortField,
            PageSize = 10
        }, Ct);

        result.Rows.Select(row => row.Id).ShouldBe(expectedIds);
    }

    [Fact]
    public async Task ExportCompaniesCsvAsync_ExportsEveryRowOfTheFilteredListNotOnlyThePage()
    {
        var sut = await SeedQueryAsync();

        // PageIndex 3 with PageSize 1 lies past both rows, yet both are exported. The export
        // therefore ignores paging but keeps the descending OrgNumber sort, which puts 922 before
        // 911.
        var csv = await sut.ExportCompaniesCsvAsync(
            new CompanyListPageParams { SortField = CompanyListSortField.OrgNumber, SortDirection = ListPageSortDirection.Desc, PageIndex = 3, PageSize = 1 },
            Ct);

        // The first three bytes are skipped before decoding, so the expected text starts at the
        // header. Fields are separated by semicolons and lines end in CRLF. For Fjordbygg the
        // numbers read 1 contact, 2 approvals held, 1 of them valid, and 1 product.
        Encoding.UTF8.GetString(csv, 3, csv.Length - 3).ShouldBe(
            "Org.nr;Name;Land;Kontakter;Innehaver;Innehaver av gyldige;Produsent\r\n"
            + "922;Takgruppen AS;Sverige (f);0;0;0;0\r\n"
            + "911;Fjordbygg AS;Norge;1;2;1;1\r\n");
    }

    /// <summary>
    /// " Bygg " matches both Fjordbygg and Gamle Bygg, so the term is matched without its outer
    /// spaces and regardless of case. "93" matches only Gamle Bygg's org number 933, which is left
    /// out while inactive companies are excluded. "*" with inactive companies included returns all
    /// three, in name order.
    /// </summary>
    [Theory]
    [InlineData(null, false, new[] { Fjordbygg, Takgruppen })]
    [InlineData("*", true, new[] { Fjordbygg, GamleBygg, Takgruppen })]
    [InlineData(" Bygg ", true, new[] { Fjordbygg, GamleBygg })]
    [InlineData("92", false, new[] { Takgruppen })]
    [InlineData("93", false, new int[0])]
    public async Task SearchLists_MatchNameOrOrgNumberAndLeaveOutInactiveUnlessAsked(string? search, bool includeInactive, int[] expectedIds)
    {
        // All three search methods must give the same ids in the same order for each case.
        // GetCompaniesSimpleAsync takes a non-null string, so a null search is passed as "".
        var sut = await SeedQueryAsync();

        (await sut.GetAllAsync(includeInactive, search, Ct)).Select(row => row.Id).ShouldBe(expectedIds);
        (await sut.GetListAsync(includeInactive, search, Ct)).Select(row => row.Id).ShouldBe(expectedIds);
        (await sut.GetCompaniesSimpleAsync(search ?? "", includeInactive, Ct)).Select(row => row.Id).ShouldBe(expectedIds);
    }

    [Fact]
    public async Task GetAllAsync_TakesTheFirstAddressWithACountryAndCountsRelations()
    {
        var sut = await SeedQueryAsync();

        var result = await sut.GetAllAsync(cancellationToken: Ct);

        // Takgruppen's type-1 address has no country, so its address, country code and country
        // name all come from the Swedish "Box 7" address.
        var takgruppen = result.Single(row => row.Id == Takgruppen);
        (takgruppen.Address, takgruppen.CountryCode, takgruppen.Country).ShouldBe(("Box 7", "SE", "Sverige (f)"));
        var fjordbygg = result.Single(row => row.Id == Fjordbygg);
        (fjordbygg.Address, fjordbygg.CountryCode, fjordbygg.ApprovalCount, fjordbygg.ValidApprovalCount, fjordbygg.ProductCount, fjordbygg.ContactCount)
            .ShouldBe(("Kaia 1", "NO", 2, 1, 1, 1));
        // Country rows get their ids from the database when saved, so only a positive id is
        // checked.
        fjordbygg.CountryId.ShouldBeGreaterThan(0);
    }

    [Fact]
    public async Task GetCompanyAuditLookupAsync_ListsEveryCompanyByName()
    {
        var sut = await SeedQueryAsync();

        var result = await sut.GetCompanyAuditLookupAsync(Ct);

        // Inactive Gamle Bygg is included here, and the names come back in alphabetical order.
        result.Select(company => company.Name).ShouldBe(["Fjordbygg AS", "Gamle Bygg AS", "Takgruppen AS"]);
    }

    [Fact]
    public async Task GetAsync_ReturnsTheCompanyWithContactsAddressesProductsAndApprovals()
    {
        var sut = await SeedQueryAsync();

        var result = await sut.GetAsync(Fjordbygg, Ct);

        result.ShouldNotBeNull();
        (result.Name, result.OrgNumber, result.Email, result.IsActive).ShouldBe(("Fjordbygg AS", "911", "post@fjordbygg.no", true));
        // Phone comes from the person's Mobile, while Email is the one stored on the company link
        // rather than on the person.
        var contact = result.Contacts.ShouldHaveSingleItem();
        (contact.FirstName, contact.Phone, contact.Email).ShouldBe(("Kari", "900", "kari@fjordbygg.no"));
        result.Addresses.ShouldHaveSingleItem().City.ShouldBe("Bergen");
        // ProductNumber and ApprovalTypeId both come from the product's approval "20001", created
        // through ApprovalSeed.
        var product = result.Products.ShouldHaveSingleItem();
        (product.Name, product.ProductNumber, product.ApprovalTypeId).ShouldBe(("Takplate", "20001", "TechnicalApproval"));
        result.Approvals.Select(approval => approval.Number).Order().ShouldBe(["19999", "20001"]);
        // Both approvals read "Gyldig", including the one that expired in 2000, so the status
        // shown is the one set in the seed and not one worked out from the valid-to date. An
        // unknown id such as 99 gives null.
        result.Approvals.ShouldAllBe(approval => approval.ApprovalStatus!.Name == "Gyldig");
        (await sut.GetAsync(99, Ct)).ShouldBeNull();
    }

    [Fact]
    public async Task GetProductsByProducerAsync_ListsTheProductsTheCompanyMakes()
    {
        // The products-by-producer query is a separate service, so the provider from SeedAsync is
        // kept instead of going through SeedQueryAsync.
        var services = await SeedAsync(TestCertContextFactory.CreateSqlite());
        var sut = services.GetRequiredService<ICompanyProductsByProducerQuery>();

        var result = await sut.GetProductsByProducerAsync(Fjordbygg, Ct);

        // For the approval numbered 20001 the ApprovalName reads "TG 20001". Takgruppen makes no
        // products and gets an empty list.
        var product = result.ShouldHaveSingleItem();
        (product.Name, product.ApprovalName).ShouldBe(("Takplate", "TG 20001"));
        (await sut.GetProductsByProducerAsync(Takgruppen, Ct)).ShouldBeEmpty();
    }
}
