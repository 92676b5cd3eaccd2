/*
 * Checks the pending-report, latest-published, year-count and expiring-person-approval queries
 * against small data sets built per test. xUnit makes a new instance for each test, so every test
 * gets its own context. Each test calls Seed once with approvals built by Product and Person, then
 * resolves the query with Sut and checks the rows. No clock is fixed, so date-dependent tests
 * build their data relative to DateTime.Now or DateTime.Today.
 */
using BririNia.Application.Features.Reports;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Reports;

public class ReportQueriesTests
{
    private readonly CertContext _dbContext = TestCertContextFactory.Create();

    [Fact]
    public async Task GetContractPendingReport_KeepsContractsSentOverTwoWeeksAgoAndNotReceived()
    {
        var now = DateTime.Now;
        var officer = new Employee { FirstName = "Per", LastName = "Hansen", UserName = "per" };
        // Only 100 is kept: 101 was sent five days ago, 102 has been received and 103 has status
        // 2.
        Seed(
            Product("100", approval => { approval.ContractSentDate = now.AddDays(-20); approval.RevisionOfficer = officer; approval.Comment = "Purret"; }),
            Product("101", approval => approval.ContractSentDate = now.AddDays(-5)),
            Product("102", approval => { approval.ContractSentDate = now.AddDays(-20); approval.ContractReceivedDate = now; }),
            Product("103", approval => { approval.ContractSentDate = now.AddDays(-20); approval.ApprovalStatusId = 2; }));

        var report = await Sut<IPendingReportsQuery>().GetContractPendingReport(TestContext.Current.CancellationToken);

        // The holder comes from the Company with Id 1, the leader from the revision officer's
        // first and last name, and the status from the name of status 1.
        var row = report.ShouldHaveSingleItem();
        row.ProductNumber.ShouldBe("100");
        row.HolderName.ShouldBe("Holder AS");
        row.ProjectLeaderForRevision.ShouldBe("Per Hansen");
        row.ProductStatus.ShouldBe("Gyldig");
        row.Comment.ShouldBe("Purret");
    }

    [Fact]
    public async Task GetRenewalPendingReport_KeepsProductAndPersonApprovalsWhoseRenewalWasSentOverTwoWeeksAgo()
    {
        var now = DateTime.Now;
        // 200 at 15 days is kept and 201 at 13 days is not, so the cut lies between them. 202 is
        // received, and person 300 at 30 days is kept.
        Seed(
            Product("200", approval => approval.RenewalSentDate = now.AddDays(-15)),
            Product("201", approval => approval.RenewalSentDate = now.AddDays(-13)),
            Product("202", approval => { approval.RenewalSentDate = now.AddDays(-15); approval.RenewalRecvDate = now; }),
            Person("300", approval => approval.RenewalSentDate = now.AddDays(-30)));

        var report = await Sut<IPendingReportsQuery>().GetRenewalPendingReport(TestContext.Current.CancellationToken);

        report.Select(row => row.ProductNumber).Order().ShouldBe(["200", "300"]);
        // A person approval has no revision officer here, so the leader column is empty text, not
        // null.
        report.Single(row => row.ProductNumber == "300").ProjectLeaderForRevision.ShouldBe("");
    }

    [Fact]
    public async Task GetLatestPublishedRevisions_MergesProductAndPersonRevisionsNewestFirst_AndALeaderSeesOnlyTheProductsOfHisProjects()
    {
        var leader = new Employee { FirstName = "Lise", LastName = "Leder", UserName = "lise" };
        var project = new Project { Number = "P-1", ProjectManager = leader };
        // Product 3 has no revision date and is never listed. Only product 1 has a control project
        // managed by the leader.
        Seed(
            Product("1", approval => { approval.RevisedDate = new DateTime(2026, 3, 1); approval.ControlProject = project; }),
            Product("2", approval => approval.RevisedDate = new DateTime(2026, 4, 1)),
            Product("3"),
            Person("9", approval => approval.RevisedDate = new DateTime(2026, 5, 1)));
        var sut = Sut<ILatestPublishedApprovalQuery>();

        // The limit of 2 keeps person 9 (May) and product 2 (April) and drops product 1 (March).
        // Numbers come back prefixed with the type code.
        var latest = await sut.GetLatestPublishedRevisions(limit: 2);
        // leader.Id is read after Seed, so it holds the key assigned when the context saved the
        // leader.
        var leaders = await sut.GetLatestPublishedRevisions(10, leader.Id, TestContext.Current.CancellationToken);

        latest.Select(row => $"{row.Number}|{row.HolderName}|{row.ApprovalType}").ShouldBe(
            ["PC 9|Kari Nordmann|PersonApproval", "TG 2|Holder AS|ProductApproval"]);
        leaders.ShouldHaveSingleItem().Number.ShouldBe("TG 1");
    }

    [Fact]
    public async Task GetLatestPublishedNewIssues_ListsValidIssuedProductsNewestFirst()
    {
        var leader = new Employee { FirstName = "Lise", LastName = "Leder", UserName = "lise" };
        // Product 3 has status 2 and product 4 has no issue date, so neither is listed.
        Seed(
            Product("1", approval => { approval.IssuedDate = new DateTime(2026, 1, 1); approval.ControlProject = new Project { Number = "P-1", ProjectManager = leader }; }),
            Product("2", approval => approval.IssuedDate = new DateTime(2026, 2, 1)),
            Product("3", approval => { approval.IssuedDate = new DateTime(2026, 3, 1); approval.ApprovalStatusId = 2; }),
            Product("4"));
        var sut = Sut<ILatestPublishedApprovalQuery>();

        var latest = await sut.GetLatestPublishedNewIssues();
        var leaders = await sut.GetLatestPublishedNewIssues(10, leader.Id, TestContext.Current.CancellationToken);

        latest.Select(row => $"{row.Number}|{row.IssuedDate:yyyy-MM-dd}").ShouldBe(["TG 2|2026-02-01", "TG 1|2026-01-01"]);
        leaders.ShouldHaveSingleItem().Number.ShouldBe("TG 1");
    }

    /// <summary>
    /// endYear 2025 with three years gives 2023 to 2025, so TG product 4 (2022) falls outside.
    /// "Person" selects person approval 7, and the unknown "XX" gives a zero for each year.
    /// </summary>
    [Theory]
    [InlineData("TG", "2023:0 2024:2 2025:1")]
    [InlineData("PS", "2023:1 2024:0 2025:0")]
    [InlineData("Person", "2023:0 2024:0 2025:1")]
    [InlineData("XX", "2023:0 2024:0 2025:0")]
    public async Task GetValidApprovalsCountPerYear_CountsTheValidApprovalsOfTheTypeIssuedEachYear(string approvalType, string expected)
    {
        // Product 5 first applies Issued, then overrides its status to 2, so it is left out of the
        // valid counts.
        Seed(
            Product("1", Issued(2024, ApprovalTypeId.TechnicalApproval)),
            Product("2", Issued(2024, ApprovalTypeId.TechnicalApproval)),
            Product("3", Issued(2025, ApprovalTypeId.TechnicalApproval)),
            Product("4", Issued(2022, ApprovalTypeId.TechnicalApproval)),
            Product("5", approval => { Issued(2025, ApprovalTypeId.TechnicalApproval)(approval); approval.ApprovalStatusId = 2; }),
            Product("6", Issued(2023, ApprovalTypeId.ProductCertificate)),
            Person("7", approval => approval.IssuedDate = new DateTime(2025, 6, 1)));

        var response = await Sut<IApprovalYearReportQuery>().GetValidApprovalsCountPerYear(
            TestContext.Current.CancellationToken, endYear: 2025, numberOfYears: 3, approvalType: approvalType);

        string.Join(" ", response.Data.Select(pair => $"{pair.Key}:{pair.Value}")).ShouldBe(expected);
        response.StartingYear.ShouldBe("2023");
        response.EndingYear.ShouldBe("2026");
    }

    [Fact]
    public async Task GetAllValidApprovalsCountPerYear_GivesEachApprovalTypeItsCountsPerYear()
    {
        Seed(
            Product("1", Issued(2024, ApprovalTypeId.TechnicalApproval)),
            Product("2", Issued(2025, ApprovalTypeId.TechnicalApproval)),
            Product("3", Issued(2025, ApprovalTypeId.TechnicalApproval)),
            Product("4", Issued(2020, ApprovalTypeId.TechnicalApproval)));

        // Two years ending in 2025 give 2024 and 2025, leaving out product 4 from 2020.
        var response = await Sut<IApprovalYearReportQuery>().GetAllValidApprovalsCountPerYear(
            TestContext.Current.CancellationToken, endYear: 2025, numberOfYears: 2);

        response.Labels.ShouldBe(["2024", "2025"]);
        response.Data.Single(series => series.ApprovalType == "TG").Counts.ShouldBe([1, 2]);
        // PC gets a series of zeros with no person approvals seeded, and SnapshotStartYear stays
        // null because no snapshots exist in this context.
        response.Data.Single(series => series.ApprovalType == "PC").Counts.ShouldBe([0, 0]);
        (response.StartingYear, response.EndingYear, response.SnapshotStartYear).ShouldBe(("2024", "2025", null));
    }

    [Fact]
    public async Task GetExpiringPersonApprovalsAsync_ListsValidUnrevokedPersonApprovalsExpiringInTheWindow_WithTheirDiscipline()
    {
        var today = DateTime.Today;
        var welding = new ApprovalDiscipline { Name = "Sveising" };
        // The window runs from today to today + 30. Approval 1 (today) and approvals 2 and 3 (+20)
        // are listed. 4 at +31 and 5 from yesterday lie outside, 6 is revoked and 7 has status 2.
        // Approval 1 names its discipline directly, 2 gets it through its standard, and 3 has
        // none.
        Seed(
            Person("2", approval => { approval.ValidToDate = today.AddDays(20); approval.Standard = new ApprovalStandard { Name = "NS-EN 9606", ApprovalDiscipline = welding }; }),
            Person("1", approval => { approval.ValidToDate = today; approval.ApprovalDiscipline = new ApprovalDiscipline { Name = "Lodding" }; }),
            Person("3", approval => approval.ValidToDate = today.AddDays(20)),
            Person("4", approval => approval.ValidToDate = today.AddDays(31)),
            Person("5", approval => approval.ValidToDate = today.AddDays(-1)),
            Person("6", approval => { approval.ValidToDate = today.AddDays(5); approval.RevocedDate = today; }),
            Person("7", approval => { approval.ValidToDate = today.AddDays(5); approval.ApprovalStatusId = 2; }));

        var items = await Sut<IDashboardExpiringPersonApprovalQuery>().GetExpiringPersonApprovalsAsync(today, today.AddDays(30), TestContext.Current.CancellationToken);

        // Approval 1 comes first even though it was seeded after 2.
        items.Select(item => $"{item.Number}|{item.Discipline}|{item.ValidToDate:yyyy-MM-dd}").ShouldBe(
            [$"1|Lodding|{today:yyyy-MM-dd}", $"2|Sveising|{today.AddDays(20):yyyy-MM-dd}", $"3||{today.AddDays(20):yyyy-MM-dd}"]);
    }

    /// <summary>
    /// Resolved from the factory without a fixed TimeProvider.
    /// </summary>
    private T Sut<T>() where T : notnull => TestServiceProviderFactory.Create(_dbContext).GetRequiredService<T>();

    /// <summary>
    /// The issue date is 1 March of the given year.
    /// </summary>
    private static Action<ProductApproval> Issued(int year, ApprovalTypeId typeId) => approval =>
    {
        approval.IssuedDate = new DateTime(year, 3, 1);
        approval.ApprovalTypeId = typeId;
    };

    /// <summary>
    /// HolderId 1 matches the Company that Seed adds. configure runs last, so it can override any
    /// default.
    /// </summary>
    private static ProductApproval Product(string number, Action<ProductApproval>? configure = null)
    {
        var approval = new ProductApproval
        {
            Number = number,
            Name = $"Produkt {number}",
            ApprovalTypeId = ApprovalTypeId.TechnicalApproval,
            ApprovalStatusId = 1,
            HolderId = 1
        };
        configure?.Invoke(approval);
        return approval;
    }

    /// <summary>
    /// The certified person gives the holder name "Kari Nordmann" seen in the revision list.
    /// </summary>
    private static PersonApproval Person(string number, Action<PersonApproval>? configure = null)
    {
        var approval = new PersonApproval
        {
            Number = number,
            Name = "Kari Nordmann",
            ApprovalTypeId = ApprovalTypeId.PersonCertification,
            ApprovalStatusId = 1,
            CertifiedPerson = new CertifiedPerson { FirstName = "Kari", LastName = "Nordmann" }
        };
        configure?.Invoke(approval);
        return approval;
    }

    /// <summary>
    /// Adds lookup rows with fixed keys, so it must run only once per test context. Saving and then
    /// clearing the tracker makes the queries read from the store.
    /// </summary>
    private void Seed(params Approval[] approvals)
    {
        _dbContext.AddRange(
            new Company { Id = 1, Name = "Holder AS" },
            new ApprovalStatus { Id = 1, Name = "Gyldig" },
            new ApprovalStatus { Id = 2, Name = "Ugyldig" },
            new ApprovalType { Id = ApprovalTypeId.TechnicalApproval, Code = "TG", Name = "Teknisk godkjenning" },
            new ApprovalType { Id = ApprovalTypeId.ProductCertificate, Code = "PS", Name = "Produktsertifikat" },
            new ApprovalType { Id = ApprovalTypeId.PersonCertification, Code = "PC", Name = "Person" });
        _dbContext.AddRange(approvals);
        _dbContext.SaveChanges();
        _dbContext.ChangeTracker.Clear();
    }
}
