/*
 * Checks the person diagnostics query over a graph in which the persons Ola and Kari fill approval
 * roles and company links. Each test first calls SeedAsync, which saves the graph before resolving
 * IPersonDiagnosticsQuery over the same context, so every query reads stored rows. The tests cover
 * the summary and its warnings, finding exactly one person by id or e-mail, paging of approval
 * usages, and the holder-contact and company-link lists.
 */
using BririNia.Application.Features.AdminDiagnostics;
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.AdminDiagnostics;

public class PersonDiagnosticsQueryTests
{
    private static CancellationToken Ct => TestContext.Current.CancellationToken;

    /// <summary>
    /// Fixed ids let the tests query the two persons without reading generated keys; 99, used
    /// below, belongs to no seeded person.
    /// </summary>
    private const int Ola = 10, Kari = 20;

    // Ola, a former employee, is approval officer and holder contact of 20001 (its holder has no link to him) and head of
    // research of 20002. Kari holds a person approval, is linked to Fjordbygg and is its contact for 20003.
    // Two persons share felles@firma.no.
    private static async Task<IPersonDiagnosticsQuery> SeedAsync()
    {
        var dbContext = TestCertContextFactory.CreateSqlite();
        var seed = new ApprovalSeed();
        var fjordbygg = new Company { Name = "Fjordbygg AS", OrgNumber = "911" };
        var ola = new Employee { Id = Ola, FirstName = "Ola", LastName = "Aas", UserName = "ola", EmployeeNumber = 42, Email = "Ola@Firma.no", FormerEmployee = true };
        var kari = new CertifiedPerson { Id = Kari, FirstName = "Kari", LastName = "Nordmann", Email = "kari@firma.no", PrivateEmail = "kari@privat.no" };
        // One Employee object fills both roles, and no CompanyPerson row joins him to the holder,
        // which makes the one holder-contact mismatch the summary counts.
        var officerOf = seed.ProductApproval("20001", holder: fjordbygg, holderContact: ola, approvalOfficer: ola);
        var headOf = seed.ProductApproval("20002");
        headOf.HeadOfResearch = ola;
        // The holder company is a single instance reached through navigations, so it is stored
        // once and shared by 20001, 20003 and Kari's company link.
        dbContext.AddRange(
            officerOf,
            headOf,
            seed.ProductApproval("20003", holder: fjordbygg, holderContact: kari),
            new PersonApproval { Number = "P-1", Name = "Sertifikat", CertifiedPerson = kari, ApprovalType = seed.Type, ApprovalStatus = seed.Status },
            new CompanyPerson { Company = fjordbygg, Person = kari, Email = "kari@fjordbygg.no" },
            new Person { Id = 30, FirstName = "A", LastName = "Felles", Email = "felles@firma.no" },
            new Person { Id = 31, FirstName = "B", LastName = "Felles", Email = "felles@firma.no" });
        await dbContext.SaveChangesAsync(Ct);
        return TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonDiagnosticsQuery>();
    }

    [Fact]
    public async Task GetPersonDiagnosticsAsync_SummarisesUsagesAndWarnsOfMissingLinksAndFormerEmployees()
    {
        var sut = await SeedAsync();

        var result = await sut.GetPersonDiagnosticsAsync(Ola, null, Ct);

        // Ola's expected counts are no person approvals, one holder-contact and one
        // approval-officer use on 20001, no company links, one mismatch on 20001, and 2
        // former-employee assignments from his roles on 20001 and 20002.
        var summary = result.Summary;
        (summary.Name, summary.Discriminator, summary.EmployeeNumber, summary.UserName, summary.FormerEmployee).ShouldBe(("Ola Aas", "Employee", (int?)42, "ola", (bool?)true));
        (summary.PersonApprovalCount, summary.HolderContactUsageCount, summary.ApprovalOfficerUsageCount, summary.CompanyLinkCount,
            summary.HolderContactMismatchCount, summary.FormerEmployeeAssignmentCount).ShouldBe((0, 1, 1, 0, 1, 2));
        // ShouldBe on a sequence compares in order, so the mismatch warning must come before the
        // former-employee warning.
        result.Warnings.Select(warning => warning.Code).ShouldBe(["HolderContactNotLinkedToHolderCompany", "FormerEmployeeAssignment"]);
    }

    /// <summary>
    /// The padded, upper-case work address still finds Kari, so the lookup trims and ignores case;
    /// the second case matches only her private address.
    /// </summary>
    [Theory]
    [InlineData(" KARI@firma.no ")]
    [InlineData("kari@privat.no")]
    public async Task GetPersonDiagnosticsAsync_ByEmail_FindsThePersonByWorkThenPrivateAddress(string email)
    {
        var sut = await SeedAsync();

        var result = await sut.GetPersonDiagnosticsAsync(null, email, Ct);

        (result.Summary.PersonId, result.Summary.PersonApprovalCount, result.Summary.CompanyLinkCount, result.Summary.HolderContactMismatchCount)
            .ShouldBe((Kari, 1, 1, 0));
        // Kari is a CertifiedPerson, not an Employee, so no employee number is reported, and with
        // no mismatch or former-employee role there are no warnings; her holder-contact use on
        // 20003 is no mismatch because she is linked to its holder.
        result.Summary.EmployeeNumber.ShouldBeNull();
        result.Warnings.ShouldBeEmpty();
    }

    /// <summary>
    /// Neither or both of id and e-mail, and id 0, are argument errors; an unknown id or e-mail is
    /// not found; the address shared by persons 30 and 31 matches two people and is an argument
    /// error rather than a pick.
    /// </summary>
    [Theory]
    [InlineData(null, null, typeof(ArgumentException))]
    [InlineData(Kari, "kari@firma.no", typeof(ArgumentException))]
    [InlineData(0, null, typeof(ArgumentException))]
    [InlineData(99, null, typeof(KeyNotFoundException))]
    [InlineData(null, "nobody@firma.no", typeof(KeyNotFoundException))]
    [InlineData(null, "felles@firma.no", typeof(ArgumentException))]
    public async Task GetPersonDiagnosticsAsync_NotExactlyOnePerson_Throws(int? personId, string? email, Type expected)
    {
        var sut = await SeedAsync();

        // Any exception is caught first, then ShouldBeOfType demands the exact expected type, so a
        // subclass would fail.
        var exception = await Should.ThrowAsync<Exception>(() => sut.GetPersonDiagnosticsAsync(personId, email, Ct));

        exception.ShouldBeOfType(expected);
    }

    /// <summary>
    /// Approval-officer usages come before head-of-research ones. Page 0 is reported as page 1;
    /// page size 0 becomes 50 and 1000 is cut to 500; at size 1, page 2 holds only Ola's second
    /// usage.
    /// </summary>
    [Theory]
    [InlineData(Ola, 0, 0, 50, new[] { "ApprovalOfficer", "HeadOfResearch" })]
    [InlineData(Ola, 2, 1, 1, new[] { "HeadOfResearch" })]
    [InlineData(Ola, 1, 1000, 500, new[] { "ApprovalOfficer", "HeadOfResearch" })]
    [InlineData(Kari, 1, 10, 10, new[] { "CertifiedPersonApproval" })]
    public async Task GetPersonApprovalUsagesAsync_PagesTheUsagesByTypeAndCode(int personId, int page, int pageSize, int expectedPageSize, string[] expectedTypes)
    {
        var sut = await SeedAsync();

        var result = await sut.GetPersonApprovalUsagesAsync(personId, page, pageSize, Ct);

        result.Rows.Select(row => row.UsageType).ShouldBe(expectedTypes);
        (result.Page, result.PageSize).ShouldBe((Math.Max(page, 1), expectedPageSize));
        result.TotalCount.ShouldBe(personId == Ola ? 2 : 1);
        // Ola at size 50 gives ceil(2 / 50.0) = 1 page; at size 1 it gives 2 pages.
        result.TotalPages.ShouldBe((int)Math.Ceiling(result.TotalCount / (double)expectedPageSize));
    }

    [Fact]
    public async Task HolderContactUsagesAndCompanyLinks_ListThemAndFlagAContactWithoutLink()
    {
        var sut = await SeedAsync();

        var olaUsage = (await sut.GetPersonHolderContactUsagesAsync(Ola, 1, 10, Ct)).Rows.ShouldHaveSingleItem();
        var kariUsage = (await sut.GetPersonHolderContactUsagesAsync(Kari, 1, 10, Ct)).Rows.ShouldHaveSingleItem();
        var kariLink = (await sut.GetPersonCompanyLinksAsync(Kari, 1, 10, Ct)).Rows.ShouldHaveSingleItem();

        (olaUsage.ApprovalCode, olaUsage.HolderCompanyName, olaUsage.HolderContactMismatch).ShouldBe(("TG 20001", "Fjordbygg AS", true));
        (kariUsage.ApprovalCode, kariUsage.HolderContactMismatch).ShouldBe(("TG 20003", false));
        (kariLink.CompanyName, kariLink.CompanyOrgNumber, kariLink.LinkEmail).ShouldBe(("Fjordbygg AS", "911", "kari@fjordbygg.no"));
        // An unknown person makes the company-link list throw instead of returning an empty page.
        await Should.ThrowAsync<KeyNotFoundException>(() => sut.GetPersonCompanyLinksAsync(99, 1, 10, Ct));
    }
}
