/*
 * Tests the control fee query and repository on a CertContext from TestCertContextFactory.Create,
 * made new in each test. The first test seeds approval fees, projects and a historical fee, then
 * reads them back. The theory checks the average, median and counts of the aggregate. The last
 * test creates, reads and updates an approval fee through the repository.
 */
using BririNia.Application.Features.ControlFees;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.ControlFees;

public class ControlFeeTests
{
    [Fact]
    public async Task ControlFees_ListTheApprovalFeesAndTheProjectsWithTheirHistory()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var type = new ApprovalType { Id = ApprovalTypeId.Enk, Code = "ENK", Name = "Enkel" };
        dbContext.ApprovalFees.AddRange(
            new ApprovalFee { ApprovalType = type, PriceCode = "A1", Fee = 2500m, Interval = 12, Description = "Årlig" },
            new ApprovalFee { ApprovalType = type, PriceCode = "A2", Fee = 900m });
        var manager = new Employee { FirstName = "Per", LastName = "Prosjekt", UserName = "per" };
        var second = new Project { Number = "P-2", ControlFee = 300, ProjectManager = manager };
        // P-0 has neither a fee nor a manager and is expected to be left out. P-2 is added first
        // but is expected after P-1 in the project list.
        dbContext.Projects.AddRange(second, new Project { Number = "P-1", ControlFee = 100, ProjectManager = manager }, new Project { Number = "P-0" });
        // This first save gives P-2 its Id, which the historical fee needs as its ProjectId.
        await dbContext.SaveChangesAsync(token);
        dbContext.Set<HistoricalControlFee>().Add(new HistoricalControlFee { ProjectId = second.Id, ControlFee = 250, ValidToDate = new DateTime(2025, 12, 31) });
        await dbContext.SaveChangesAsync(token);
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IControlFeeQuery>();

        var fees = await query.GetApprovalFeesAsync(token);
        var projects = await query.GetProjectsWithControlFeesAsync(token);

        fees.OrderBy(f => f.PriceCode).Select(f => (f.PriceCode, f.Fee, f.ApprovalTypeId, f.ApprovalType!.Code)).ShouldBe([("A1", 2500m, ApprovalTypeId.Enk, "ENK"), ("A2", 900m, ApprovalTypeId.Enk, "ENK")]);
        projects.Select(p => (p.Number, p.ControlFee, p.ProjectManager!.LastName)).ShouldBe([("P-1", (int?)100, "Prosjekt"), ("P-2", (int?)300, "Prosjekt")]);
        // Index 1 is P-2, the project that holds the historical fee.
        projects[1].HistoricalControlFees!.Select(h => h.ControlFee).ShouldBe([250]);
    }

    // The fourth project has no manager, which counts as none.
    [Theory]
    [InlineData(new[] { 100, 200, 400 }, 233d, 200, 2)]
    [InlineData(new[] { 100, 201, 202, 400 }, 226d, 202, 2)]
    [InlineData(new int[0], 0d, 0, 0)]
    public async Task ControlFeeAggregate_AveragesAndTakesTheMedianRoundedAwayFromZero(int[] controlFees, double average, int median, int managers)
    {
        // For 100, 200 and 400, the average 700/3 = 233.33 is expected as 233 and the median is
        // 200. For 100, 201, 202 and 400, the average 903/4 = 225.75 becomes 226, and the middle
        // pair gives (201 + 202)/2 = 201.5, rounded away from zero to 202.
        await using var dbContext = TestCertContextFactory.Create();
        var managerA = new Employee { FirstName = "A", LastName = "A", UserName = "a" };
        var managerB = new Employee { FirstName = "B", LastName = "B", UserName = "b" };
        // Project 0 gets manager A, project 3 gets none and the rest get manager B, so every case
        // with fees has two distinct managers.
        dbContext.Projects.AddRange(controlFees.Select((fee, i) => new Project { Number = $"P-{i}", ControlFee = fee, ProjectManager = i == 0 ? managerA : i == 3 ? null : managerB }));
        // P-x has a manager but no control fee. The expected project and manager counts leave it
        // out, which is why the empty case expects zero managers even though A manages P-x.
        dbContext.Projects.Add(new Project { Number = "P-x", ProjectManager = managerA });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IControlFeeQuery>();

        var aggregate = await query.GetControlFeeAggregateAsync(TestContext.Current.CancellationToken);

        (aggregate.ControlFeeAverage, aggregate.ControlFeeMedian, aggregate.Projects, aggregate.ProjectManagers).ShouldBe((average, (decimal)median, controlFees.Length, managers));
    }

    [Fact]
    public async Task ControlFeeRepository_CreatesAndUpdatesApprovalFees()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        // Both approval types are saved first because the update moves the fee from Enk to Ekom.
        dbContext.ApprovalTypes.AddRange(new ApprovalType { Id = ApprovalTypeId.Enk, Code = "ENK" }, new ApprovalType { Id = ApprovalTypeId.Ekom, Code = "EKOM" });
        await dbContext.SaveChangesAsync(token);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IControlFeeRepository>();

        var created = await repository.CreateApprovalFeeAsync(new ApprovalFeeCreateUpdateDto { ApprovalTypeId = ApprovalTypeId.Enk, PriceCode = "A1", Fee = 2500m, Interval = 12 }, token);
        var fee = await repository.GetApprovalFeeAsync(created.Id, token);
        // The update DTO leaves Interval unset, and the test expects it to become null, so
        // updating replaces every field instead of merging with the old values.
        var updated = await repository.UpdateApprovalFeeAsync(fee!, new ApprovalFeeCreateUpdateDto { ApprovalTypeId = ApprovalTypeId.Ekom, PriceCode = "B1", Fee = 3000m, Description = "Ny" }, token);

        (created.PriceCode, created.Fee, created.Interval).ShouldBe(("A1", (decimal?)2500m, (int?)12));
        (updated.Id, updated.ApprovalTypeId, updated.PriceCode, updated.Fee, updated.Interval, updated.Description).ShouldBe((created.Id, ApprovalTypeId.Ekom, "B1", (decimal?)3000m, (int?)null, "Ny"));
        // Exactly one fee row remains, so the update changed the created row rather than adding a
        // new one. An unknown id gives null.
        dbContext.ApprovalFees.Single().PriceCode.ShouldBe("B1");
        (await repository.GetApprovalFeeAsync(999, token)).ShouldBeNull();
    }
}
