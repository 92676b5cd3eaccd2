/*
 * Checks the dashboard approval series, the snapshot counts and the report-year list against one
 * shared snapshot data set. SeededSnapshots builds that data once for the class as an xUnit class
 * fixture. Sut resolves each service over its context with the clock fixed at Now. The expected
 * series show which source fills each month: compact monthly counts, legacy per-approval snapshot
 * rows, or live approvals for the current month. Tests must only read, since every test in the
 * class sees the same context.
 */
using BririNia.Application.Features.ApprovalSnapshots;
using BririNia.Application.Features.Reports;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Reports;

// Snapshots: compact counts for Dec 2025 and Jan 2026, per-approval (legacy) rows for Jun 2023, Jan and Feb 2026; now is 15 May 2026.
public class ApprovalSeriesTests(ApprovalSeriesTests.SeededSnapshots seeded) : IClassFixture<ApprovalSeriesTests.SeededSnapshots>
{
    /// <summary>
    /// Mid-May 2026, so the 2026 monthly series has five points, January to May, and May is the
    /// current month.
    /// </summary>
    private static readonly DateTime Now = new(2026, 5, 15, 12, 0, 0);

    [Fact]
    public async Task GetAllValidApprovalsCountPerYear_Monthly_TakesCompactCountsThenLegacySnapshotsThenLiveCountsForTheCurrentMonth()
    {
        var response = await Sut<IDashboardApprovalSeriesQuery>().GetAllValidApprovalsCountPerYear("monthly", TestContext.Current.CancellationToken, year: 2026);

        // For TG, January is the compact count 7 and February counts legacy rows, where a3 has
        // status 2 and a4 is issued in June. March and April have no snapshot, and May is live. PC
        // shows only in May, from the person approval. The CPR and PC labels differ from the
        // seeded type rows (CPR-K, "Personer"), so the series does not take them from those rows.
        response.Data.Select(series => $"{series.ApprovalType}|{series.ApprovalTypeName}|{string.Join(",", series.Counts)}").ShouldBe(
        [
            "TG|Teknisk godkjenning|7,2,0,0,2",
            "PS|Produktsertifikat|0,0,0,0,0",
            "CPR|CPR|0,1,0,0,1",
            "PC|Personsertifisering|0,0,0,0,1"
        ]);
        // SnapshotStartYear follows the earliest compact snapshot (December 2025), not the June
        // 2023 legacy row.
        response.Labels.Length.ShouldBe(5);
        (response.StartingYear, response.EndingYear, response.SnapshotStartYear).ShouldBe(("2026", "2026", 2025));
        response.GroupData.ShouldBeNull();
    }

    [Fact]
    public async Task GetAllValidApprovalsCountPerYear_Yearly_SpansTheCompactSnapshotYearsAndTakesDecemberOfPastYears()
    {
        var response = await Sut<IDashboardApprovalSeriesQuery>().GetAllValidApprovalsCountPerYear("yearly", TestContext.Current.CancellationToken);

        // Labels run over the compact snapshot years, and the past year 2025 takes the December
        // compact count 4.
        response.Labels.ShouldBe(["2025", "2026"]);
        response.Data.First().Counts.ShouldBe([4, 2]);
    }

    [Fact]
    public async Task GetAllValidApprovalsCountPerYear_WithGroups_CountsEachProductAndCprGroupPerMonth()
    {
        var response = await Sut<IDashboardApprovalSeriesQuery>().GetAllValidApprovalsCountPerYear(
            "monthly", TestContext.Current.CancellationToken, year: 2026, includeGroups: true);

        // Compact group rows exist only for TG and Vinduer in January (3). In this data the
        // February group counts come only from the CPR and CE approvals, and both CE types appear
        // under the single code CE. The May figures match live valid approvals: a1 in Vinduer, a2
        // without a group and c1 in Betong.
        response.GroupData.ShouldNotBeNull().Select(series => $"{series.GroupCategory}|{series.ApprovalType}|{series.GroupId}|{series.GroupName}|{string.Join(",", series.Counts)}").ShouldBe(
        [
            "CprGroup|CPR|8|Betong|0,1,0,0,1",
            "ProductGroup|TG||Uten produktgruppe|0,0,0,0,1",
            "ProductGroup|TG|5|Vinduer|3,0,0,0,1",
            "ProductGroup|CE||Uten produktgruppe|0,1,0,0,0",
            "ProductGroup|CE|5|Vinduer|0,1,0,0,0"
        ]);
    }

    [Fact]
    public async Task SnapshotCounts_CountDistinctValidApprovalsIssuedInTheYearOrMonth()
    {
        // Only a1 sits in the January 2026 snapshot, which gives the January-only count of 1. The
        // CPR counts are 0 although c1 is in the February snapshot, since c1 was issued in 2025.
        var sut = Sut<IApprovalSnapshotQuery>();
        var cancellationToken = TestContext.Current.CancellationToken;

        (await sut.GetSnapshotCountAsync(2026, cancellationToken: cancellationToken)).ShouldBe(3);
        (await sut.GetSnapshotCountAsync(2026, ApprovalTypeId.Cpr, cancellationToken)).ShouldBe(0);
        (await sut.GetSnapshotCountForMonthsAsync(2026, ApprovalTypeId.TechnicalApproval, 1, 1, cancellationToken)).ShouldBe(1);
        (await sut.GetSnapshotCountForMonthsAsync(2026, ApprovalTypeId.TechnicalApproval, 1, 2, cancellationToken)).ShouldBe(3);
        (await sut.GetSnapshotCountForMonthAsync(2026, 2, ApprovalTypeId.TechnicalApproval, cancellationToken)).ShouldBe(1);
        (await sut.GetSnapshotCountsForMonthsAsync([(2026, 1), (2026, 2)], [ApprovalTypeId.TechnicalApproval, ApprovalTypeId.Cpr], cancellationToken))
            .OrderBy(pair => pair.Key).Select(pair => $"{pair.Key.Month}:{pair.Key.TypeId}:{pair.Value}")
            .ShouldBe(["1:TechnicalApproval:1", "1:Cpr:0", "2:TechnicalApproval:1", "2:Cpr:0"]);
    }

    [Fact]
    public async Task SnapshotDatesAndYears_ReadLegacyAndCompactSnapshotsApart()
    {
        var sut = Sut<IApprovalSnapshotQuery>();
        // The latest and earliest dates and GetAvailableYearsAsync see only legacy rows (June 2023
        // to February 2026). The compact methods see December 2025 and January 2026.
        var cancellationToken = TestContext.Current.CancellationToken;

        (await sut.GetLatestSnapshotDateAsync(cancellationToken)).ShouldBe(new DateTime(2026, 2, 1));
        (await sut.GetEarliestSnapshotDateAsync(cancellationToken)).ShouldBe(new DateTime(2023, 6, 1));
        (await sut.GetEarliestCompactSnapshotDateAsync(cancellationToken)).ShouldBe(new DateTime(2025, 12, 1));
        (await sut.GetAvailableYearsAsync(cancellationToken)).ShouldBe([2023, 2026]);
        (await sut.GetCompactAvailableYearsAsync(cancellationToken)).ShouldBe([2025, 2026]);
    }

    [Fact]
    public async Task GetLegacyGroupCountsAsync_CountsCountableApprovalsInEachLinkedGroupOrTheMissingGroup()
    {
        // Only the February 2026 snapshot date is asked for. e1 is linked to Vinduer while e2 has
        // no product group, so e2 falls under "Uten produktgruppe".
        var rows = await Sut<IApprovalSnapshotQuery>().GetLegacyGroupCountsAsync([new DateTime(2026, 2, 1)], TestContext.Current.CancellationToken);

        rows.Select(row => $"{row.Category}|{row.ApprovalTypeId}|{row.GroupId}|{row.GroupName}|{row.Count}").Order().ShouldBe(
        [
            "CprGroup|Cpr|8|Betong|1",
            "ProductGroup|CeForGroupOfProducts||Uten produktgruppe|1",
            "ProductGroup|CeForSingleProducts|5|Vinduer|1"
        ]);
    }

    [Fact]
    public async Task GetAvailableYearsAsync_JoinsCompactAndLegacySnapshotYearsWithTheCurrentYear()
    {
        // 2027 is the year passed in, and it is added to the 2023 legacy year and the 2025 and
        // 2026 compact years.
        var years = await Sut<IAvailableReportYearsQuery>().GetAvailableYearsAsync(2027, TestContext.Current.CancellationToken);

        years.ShouldBe([2023, 2025, 2026, 2027]);
    }

    /// <summary>
    /// A new provider and scope for each call, all over the fixture's single context.
    /// </summary>
    private T Sut<T>() where T : notnull
    {
        var services = new ServiceCollection().AddSingleton<TimeProvider>(new FixedTime(Now));
        return TestServiceProviderFactory.Build(seeded.DbContext, services).CreateScope().ServiceProvider.GetRequiredService<T>();
    }

    private sealed class FixedTime(DateTime now) : TimeProvider
    {
        /// <summary>
        /// Now has no DateTime kind, so pairing it with a zero offset reads it as UTC.
        /// </summary>
        public override DateTimeOffset GetUtcNow() => new(now, TimeSpan.Zero);

        public override TimeZoneInfo LocalTimeZone => TimeZoneInfo.Utc;
    }

    /// <summary>
    /// Builds the shared data set once for the class and disposes of its context when the class is
    /// done.
    /// </summary>
    public sealed class SeededSnapshots : IDisposable
    {
        public CertContext DbContext { get; } = TestCertContextFactory.Create();

        public SeededSnapshots()
        {
            var windows = new ProductGroup { Id = 5, Name = "Vinduer" };
            var concrete = new CprGroup { Id = 8, Name = "Betong" };
            // a1 is valid from January and a2 from February. a3 has a1's date but status 2. a4 is
            // issued in June, after Now. c1, e1 and e2 are the 2025 CPR and CE approvals.
            var a1 = Approval("a1", ApprovalTypeId.TechnicalApproval, new DateTime(2026, 1, 10));
            var a2 = Approval("a2", ApprovalTypeId.TechnicalApproval, new DateTime(2026, 2, 10));
            var a3 = Approval("a3", ApprovalTypeId.TechnicalApproval, new DateTime(2026, 1, 10), statusId: 2);
            var a4 = Approval("a4", ApprovalTypeId.TechnicalApproval, new DateTime(2026, 6, 1));
            var c1 = Approval("c1", ApprovalTypeId.Cpr, new DateTime(2025, 1, 1));
            var e1 = Approval("e1", ApprovalTypeId.CeForSingleProducts, new DateTime(2025, 1, 1));
            var e2 = Approval("e2", ApprovalTypeId.CeForGroupOfProducts, new DateTime(2025, 1, 1));
            // The person approval p1 gets no snapshot rows, so it can only show in live counts.
            DbContext.AddRange(
                new ApprovalType { Id = ApprovalTypeId.TechnicalApproval, Code = "TG", Name = "Teknisk godkjenning" },
                new ApprovalType { Id = ApprovalTypeId.ProductCertificate, Code = "PS", Name = "Produktsertifikat" },
                new ApprovalType { Id = ApprovalTypeId.Cpr, Code = "CPR-K", Name = "Byggevareforordningen" },
                new ApprovalType { Id = ApprovalTypeId.PersonCertification, Code = "PC", Name = "Personer" },
                new ApprovalType { Id = ApprovalTypeId.CeForSingleProducts, Code = "CE", Name = "CE" },
                new ApprovalType { Id = ApprovalTypeId.CeForGroupOfProducts, Code = "CE", Name = "CE" },
                windows, concrete, a1, a2, a3, a4, c1, e1, e2,
                new ProductApprovalProductGroup { ProductApproval = a1, ProductGroup = windows },
                new ProductApprovalProductGroup { ProductApproval = e1, ProductGroup = windows },
                new ProductApprovalCprGroup { ProductApproval = c1, CprGroup = concrete },
                new PersonApproval
                {
                    Number = "p1", Name = "Kari Nordmann", ApprovalTypeId = ApprovalTypeId.PersonCertification, ApprovalStatusId = 1,
                    IssuedDate = new DateTime(2025, 1, 1), CertifiedPerson = new CertifiedPerson { FirstName = "Kari", LastName = "Nordmann" }
                },
                Compact(new DateTime(2025, 12, 1), ApprovalSnapshotCategory.Type, null, null, 4),
                Compact(new DateTime(2026, 1, 1), ApprovalSnapshotCategory.Type, null, null, 7),
                Compact(new DateTime(2026, 1, 1), ApprovalSnapshotCategory.ProductGroup, 5, "Vinduer", 3));
            // Legacy rows: c1 in June 2023, a1 alone in January 2026, and all seven product
            // approvals in February 2026. Each row copies its approval's type, status and issued
            // date.
            DbContext.AddRange(
                new[] { (c1, 2023, 6) }.Concat(new[] { a1 }.Select(approval => (approval, 2026, 1)))
                    .Concat(new[] { a1, a2, a3, a4, c1, e1, e2 }.Select(approval => (approval, 2026, 2)))
                    .Select(snapshot => new ApprovalSnapshot
                    {
                        Approval = snapshot.Item1,
                        ApprovalTypeId = snapshot.Item1.ApprovalTypeId,
                        ApprovalStatusId = snapshot.Item1.ApprovalStatusId,
                        IssuedDate = snapshot.Item1.IssuedDate,
                        SnapshotDate = new DateTime(snapshot.Item2, snapshot.Item3, 1)
                    }));
            // Saved and detached once; the tests then only read.
            DbContext.SaveChanges();
            DbContext.ChangeTracker.Clear();
        }

        public void Dispose() => DbContext.Dispose();

        /// <summary>
        /// Name equals number, and the status is 1 (valid) unless given.
        /// </summary>
        private static ProductApproval Approval(string number, ApprovalTypeId typeId, DateTime issued, int statusId = 1) => new()
        {
            Number = number,
            Name = number,
            ApprovalTypeId = typeId,
            ApprovalStatusId = statusId,
            IssuedDate = issued
        };

        /// <summary>
        /// Every compact row is typed as a technical approval. groupId and groupName stay null for
        /// the per-type rows.
        /// </summary>
        private static ApprovalSnapshotCount Compact(DateTime month, ApprovalSnapshotCategory category, int? groupId, string? groupName, int count) => new()
        {
            SnapshotDate = month,
            Category = category,
            ApprovalTypeId = ApprovalTypeId.TechnicalApproval,
            GroupId = groupId,
            GroupName = groupName,
            Count = count
        };
    }
}
