/*
 * Exercises the dashboard home queries for heads of research, the SIC view and person
 * certifications against data built with DashboardSeed. Each test seeds rows, saves, then reads
 * the result of one query. xUnit builds a new class instance for each test case, so every case
 * gets its own seed, which Dispose releases. Approvals are seeded by their days until expiry from
 * the seed's Now and Today. Optional delegates then change a single property before saving, so
 * each row that should be left out differs from a counted row by that one property.
 */
using BririNia.Application.Features.Dashboard;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using Shouldly;
using static BririNia.UnitTest.Features.Dashboard.DashboardSeed;

namespace BririNia.UnitTest.Features.Dashboard;

public class RoleDashboardTests : IDisposable
{
    private readonly DashboardSeed _seed = new();

    [Fact]
    public async Task HeadOfResearchProjectLeaders_AreTheCurrentProjectLeadersUnderTheHead_ByLastName()
    {
        // Only Leader and Colleague are expected: the former employee, the one under no head and
        // the one holding another role are all left out. Ola Annen comes before Lise Leder, so the
        // order is by last name, not first name.
        SeedProjectLeaders();
        var cancellationToken = TestContext.Current.CancellationToken;

        var fromHome = await _seed.Sut<IDashboardHomeQuery>().GetHeadOfResearchProjectLeadersAsync(_seed.ResearchHead.Id, cancellationToken);
        var fromDashboard = await _seed.Sut<IHeadOfResearchDashboardHomeQuery>().GetHeadOfResearchDashboardDataAsync(Now, _seed.ResearchHead.Id, cancellationToken);

        fromHome.Select(row => row.Name).ShouldBe(["Ola Annen", "Lise Leder"]);
        // Both queries must give the same leaders in the same order, so a change to one list's
        // filter or sort has to be matched in the other.
        fromDashboard.ProjectLeaders.Select(row => (row.Id, row.Name)).ShouldBe(fromHome.Select(row => (row.Id, row.Name)));
    }

    [Fact]
    public async Task GetHeadOfResearchDashboardDataAsync_GivesTheHeadsPortfolioRowsThatNeedAttentionAndTheUnassignedApplications()
    {
        var head = _seed.ResearchHead;
        // A row belongs to the head's portfolio here only with the head set and the NewProject
        // type; the approval that sets just the head keeps its default type and stays out.
        void Project(ProductApproval approval) { approval.HeadOfResearch = head; approval.ApprovalTypeId = ApprovalTypeId.NewProject; }
        var dueSoon = _seed.Approval(30, Project);
        var expired = _seed.Approval(-10, Project);
        // Expires far enough ahead that it is not expected among the rows needing attention.
        _seed.Approval(400, Project);
        // Same expiry as dueSoon, but status 2 keeps it out.
        _seed.Approval(30, approval => { Project(approval); approval.ApprovalStatusId = 2; });
        // Matches every other condition but is excluded by its routing mode.
        _seed.Approval(30, approval => { Project(approval); approval.RevisionPortfolioRoutingMode = RevisionPortfolioRoutingMode.ExcludedFromPortfolio; });
        _seed.Approval(30, approval => approval.HeadOfResearch = head);
        var older = _seed.Application("Eldre", ApprovalTypeId.TechnicalApproval, 9, submission => submission.AssignedHeadOfResearch = head);
        var newer = _seed.Application("Nyere", ApprovalTypeId.TechnicalApproval, 2, submission => submission.AssignedHeadOfResearch = head);
        // Of the six applications only older and newer should be listed: the start-up approval,
        // the rejected one, the one already given a project leader and the one with no assigned
        // head are all left out.
        _seed.Application("Oppstart", ApprovalTypeId.StartUpApproval, 5, submission => submission.AssignedHeadOfResearch = head);
        _seed.Application("Avvist", ApprovalTypeId.TechnicalApproval, 5, submission => { submission.AssignedHeadOfResearch = head; submission.Status = ApplicationStatus.Rejected; });
        _seed.AssignProjectLeader(_seed.Application("Fordelt", ApprovalTypeId.TechnicalApproval, 5, submission => submission.AssignedHeadOfResearch = head), _seed.Leader);
        _seed.Application("Annen", ApprovalTypeId.TechnicalApproval, 5);
        _seed.Save();

        var data = await _seed.Sut<IHeadOfResearchDashboardHomeQuery>().GetHeadOfResearchDashboardDataAsync(Now, head.Id, TestContext.Current.CancellationToken);

        // Both sides are ordered, so only membership is checked; the expired row is still listed
        // and reports a negative day count.
        data.RevisionRows.Select(row => row.Approval.Id).Order().ShouldBe(new[] { dueSoon.Id, expired.Id }.Order());
        data.RevisionRows.Single(row => row.Approval.Id == expired.Id).DaysToExpiry.ShouldBe(-10);
        // Here order matters: older, seeded with 9, comes before newer, seeded with 2.
        data.PriorityApplications.Select(row => (row.Id, row.ApplicantName, row.ApprovalTypeCode)).ShouldBe([(older.Id, "Eldre", "TG"), (newer.Id, "Nyere", "TG")]);
    }

    [Fact]
    public async Task GetSicDashboardDataAsync_CountsExpiringPendingAndOpenWork_AndListsTheFirstOfEach()
    {
        // With a 30-day window, three of these rows count: those expiring today, in 10 days and in
        // 30 days.
        SeedExpiringApprovals();
        // Renewal pending counts the two approvals with a renewal sent and none received; the one
        // already received and the person approval below do not count, giving 2.
        _seed.Approval(300, approval => approval.RenewalSentDate = Now.AddDays(-20));
        _seed.Approval(300, approval => approval.RenewalSentDate = Now.AddDays(-10));
        _seed.Approval(300, approval => { approval.RenewalSentDate = Now.AddDays(-20); approval.RenewalRecvDate = Now; });
        _seed.Db.Add(PersonApproval(300, approval => approval.RenewalSentDate = Now.AddDays(-30)));
        // Only the contract sent 20 days ago counts as pending, not the one sent 5 days ago,
        // giving 1.
        var contractPending = _seed.Approval(300, approval => approval.ContractSentDate = Now.AddDays(-20));
        _seed.Approval(300, approval => approval.ContractSentDate = Now.AddDays(-5));
        // Two open follow-ups and one done give an open count of 2.
        _seed.FollowUp(contractPending, Now);
        _seed.FollowUp(contractPending, Now);
        _seed.FollowUp(contractPending, Now, done: true);
        var oldest = _seed.Application("Første", ApprovalTypeId.TechnicalApproval, 9);
        var second = _seed.Application("Andre", ApprovalTypeId.ProductCertificate, 5);
        _seed.Application("Tredje", ApprovalTypeId.TechnicalApproval, 1);
        // The accepted application is not pending, so three applications count even though this
        // one was seeded with the largest value.
        _seed.Application("Godtatt", ApprovalTypeId.TechnicalApproval, 20, submission => submission.Status = ApplicationStatus.Accepted);
        _seed.Save();

        // PriorityListMaxItems = 2 cuts both priority lists to two rows.
        var data = await _seed.Sut<ISicDashboardHomeQuery>(options => { options.ExpiringSoonWindowDays = 30; options.PriorityListMaxItems = 2; })
            .GetSicDashboardDataAsync(Now, TestContext.Current.CancellationToken);

        (data.ExpiringProductApprovals, data.RenewalPendingApprovals, data.ContractPendingApprovals, data.OpenFollowUps, data.PendingApplications)
            .ShouldBe((3, 2, 1, 2, 3));
        // Only the approvals seeded for today and for 10 days appear, ten days apart. The one that
        // expired yesterday is not listed, and the 30-day one is cut by the cap.
        data.PriorityProductApprovals.Select(row => $"{row.ApprovalTypeCode} {row.Number} {row.HolderName} {row.ValidToDate:MM-dd}").ShouldBe(["TG 1001 Holder AS 05-15", "TG 1002 Holder AS 05-25"]);
        // Tredje falls to the cap after Første and Andre; the two approval types report the codes
        // TG and PS.
        data.PriorityApplications.Select(row => (row.Id, row.ApplicantName, row.ApprovalTypeCode)).ShouldBe([(oldest.Id, "Første", "TG"), (second.Id, "Andre", "PS")]);
    }

    /// <summary>
    /// Window 30 counts today, 10 and 30 days (3); window 10 counts today and 10 days (2); window 0
    /// counts only today (1). Both ends of the window count, and the 31-day row, yesterday's row
    /// and the revoked and invalid rows never do.
    /// </summary>
    [Theory]
    [InlineData(30, 3)]
    [InlineData(10, 2)]
    [InlineData(0, 1)]
    public async Task ExpiringSoon_CountsValidUnrevokedApprovalsFromTodayToTheEndOfTheWindow(int windowDays, int expected)
    {
        SeedExpiringApprovals();
        _seed.Save();

        var data = await _seed.Sut<ISicDashboardHomeQuery>(options => options.ExpiringSoonWindowDays = windowDays).GetSicDashboardDataAsync(Now, TestContext.Current.CancellationToken);

        data.ExpiringProductApprovals.ShouldBe(expected);
    }

    [Fact]
    public async Task CountActivePersonCertificationsAsync_CountsValidUnrevokedPersonApprovals()
    {
        // The count is 2, so the approval whose valid-to date passed 100 days ago still counts,
        // while the revoked one and the status-2 one do not.
        _seed.Db.AddRange(
            PersonApproval(100),
            PersonApproval(-100),
            PersonApproval(100, approval => approval.RevocedDate = Now),
            PersonApproval(100, approval => approval.ApprovalStatusId = 2));
        _seed.Save();

        var count = await _seed.Sut<IPersonCertificationDashboardHomeQuery>().CountActivePersonCertificationsAsync(TestContext.Current.CancellationToken);

        count.ShouldBe(2);
    }

    public void Dispose() => _seed.Dispose();

    // Valid approvals expiring today, in 10, 30 and 31 days and yesterday; a revoked and an invalid one expiring in 5 days.
    private void SeedExpiringApprovals()
    {
        foreach (var days in new[] { 0, 10, 30, 31, -1 })
        {
            _seed.Approval(days);
        }

        // Its revocation date is before Now, so it is already revoked when the query runs.
        _seed.Approval(5, approval => approval.RevocedDate = Now.AddDays(-1));
        _seed.Approval(5, approval => approval.ApprovalStatusId = 2);
    }

    private void SeedProjectLeaders()
    {
        // One shared Role row holds the project-leader role for four employees; withoutRole gets a
        // different role, so it is left out by role rather than by head.
        var projectLeader = new Role { Name = "Prosjektleder" };
        var former = _seed.NewEmployee("Per", "Tidligere", _seed.ResearchHead, former: true);
        var withoutRole = _seed.NewEmployee("Siri", "Uten", _seed.ResearchHead);
        var elsewhere = _seed.NewEmployee("Tor", "Andre");
        // This save gives the new employees their ids, which the EmployeeRole rows below set as
        // foreign keys.
        _seed.Save();
        _seed.Db.AddRange(new[] { _seed.Leader, _seed.Colleague, former, elsewhere }.Select(employee => new EmployeeRole { EmployeeId = employee.Id, Role = projectLeader }));
        _seed.Db.Add(new EmployeeRole { EmployeeId = withoutRole.Id, Role = new Role { Name = "Saksbehandler" } });
        _seed.Save();
    }

    /// <summary>
    /// Builds an unsaved person approval with status 1, expiring validForDays after Today, that the
    /// caller must add to the context. Its number comes from the days, e.g. P100 for 100. configure
    /// runs after the defaults, so it can override any of them.
    /// </summary>
    private static PersonApproval PersonApproval(int validForDays, Action<PersonApproval>? configure = null)
    {
        var approval = new PersonApproval
        {
            Number = $"P{validForDays}",
            Name = "Kari Nordmann",
            ApprovalTypeId = ApprovalTypeId.PersonCertification,
            ApprovalStatusId = 1,
            ValidToDate = Today.AddDays(validForDays),
            CertifiedPerson = new CertifiedPerson { FirstName = "Kari", LastName = "Nordmann" }
        };
        configure?.Invoke(approval);
        return approval;
    }
}
