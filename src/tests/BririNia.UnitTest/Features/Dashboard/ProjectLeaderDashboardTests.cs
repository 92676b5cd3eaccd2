/*
 * Exercises the project leader's dashboard data, the revision list page and the home query's
 * revision list page against rows built with DashboardSeed. xUnit creates a new class instance per
 * test, so each test gets its own seed, released through Dispose. Tests seed approvals in
 * different roles and states, then compare the returned approval ids with an expected set or
 * order. SeedRevisionList maps ids to short names, so an expected order can be written as one
 * string. The theory varies the assignment role and the high-severity window to show how rows are
 * ranked.
 */
using BririNia.Application.Authentication;
using BririNia.Application.Features.Dashboard;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using Shouldly;
using static BririNia.UnitTest.Features.Dashboard.DashboardSeed;

namespace BririNia.UnitTest.Features.Dashboard;

public class ProjectLeaderDashboardTests : IDisposable
{
    private readonly DashboardSeed _seed = new();

    [Fact]
    public async Task GetProjectLeaderDashboardDataAsync_KeepsTheLeadersRevisionRowsThatNeedAttention_WithCountsAndApplications()
    {
        var leader = _seed.Leader;
        // Expires in 20 days with the leader as revision officer, and is expected among the
        // revision rows.
        var dueSoon = _seed.Approval(20, approval => approval.RevisionOfficer = leader);
        // Expected through the leader's quality-assurer role, with a renewal sent 30 days ago.
        var waiting = _seed.Approval(400, approval => { approval.QualityAssurer = leader; approval.RenewalSentDate = Now.AddDays(-30); });
        // Reaches the leader only through the control project the leader manages.
        var controlled = _seed.Approval(400, approval => { approval.ControlProject = _seed.LeadersProject; approval.RenewalSentDate = Now.AddDays(-30); });
        var openChecklist = _seed.Approval(400, approval => approval.RevisionOfficer = leader);
        // Expired five days ago, and is still expected as a row.
        var expired = _seed.Approval(-5, approval => approval.RevisionOfficer = leader);
        // This and the next three are expected to stay out. They are the leader's approval 400
        // days out with nothing pending, the colleague's, the one excluded from portfolio routing,
        // and the one where the leader is only approval officer.
        _seed.Approval(400, approval => approval.RevisionOfficer = leader);
        _seed.Approval(20, approval => approval.RevisionOfficer = _seed.Colleague);
        _seed.Approval(20, approval => { approval.RevisionOfficer = leader; approval.RevisionPortfolioRoutingMode = RevisionPortfolioRoutingMode.ExcludedFromPortfolio; });
        _seed.Approval(400, approval => approval.ApprovalOfficer = leader);
        // One task is done and one is not, so the checklist summary below reads 2 tasks, 1
        // completed.
        var checklist = _seed.Checklist(openChecklist, completed: false, (10, true), (20, false));
        // One follow-up is planned after Now and one before it.
        _seed.FollowUp(controlled, new DateTime(2026, 8, 1));
        _seed.FollowUp(controlled, new DateTime(2025, 8, 1));
        // The applicant name has surrounding spaces, which the result is expected to trim.
        var assigned = _seed.Application("  Ada Søker ", ApprovalTypeId.TechnicalApproval, 3);
        _seed.AssignProjectLeader(assigned, leader);
        // Only the first of the four applications is expected. This Special one, the archived one
        // and the unassigned one are left out.
        _seed.AssignProjectLeader(_seed.Application("Spesiell", ApprovalTypeId.Special, 2), leader);
        _seed.AssignProjectLeader(_seed.Application("Arkivert", ApprovalTypeId.TechnicalApproval, 2, submission => submission.ArchivedAt = Now), leader);
        _seed.Application("Ikke tildelt", ApprovalTypeId.TechnicalApproval, 1);
        _seed.Save();
        var sut = _seed.Sut<IProjectLeaderDashboardHomeQuery>();

        var data = await sut.GetProjectLeaderDashboardDataAsync(Now, ReadingAll(leader), TestContext.Current.CancellationToken);
        var tasks = await sut.GetRevisionChecklistTasksAsync([checklist.Id], TestContext.Current.CancellationToken);

        // Compared as sorted numbers, because this data has no asserted order.
        data.RevisionRows.Select(row => row.Approval.Number).Order().ShouldBe(new[] { dueSoon, waiting, controlled, openChecklist, expired }.Select(approval => approval.Number).Order());
        var checklistRow = data.RevisionRows.Single(row => row.Approval.Id == openChecklist.Id);
        (checklistRow.HasIncompleteChecklist, checklistRow.ChecklistSummary!.TotalTasks, checklistRow.ChecklistSummary.CompletedTasks, checklistRow.ChecklistSummary.CurrentSectionTitle)
            .ShouldBe((true, 2, 1, "Dokumentasjon"));
        // The control project manager's name is first and last name joined, "Lise Leder". In the
        // counts that follow, the two follow-ups on the controlled approval give a follow-up count
        // of 1.
        data.RevisionRows.Single(row => row.Approval.Id == controlled.Id).Approval.ControlProjectManagerName.ShouldBe("Lise Leder");
        (data.RevisionApprovalCount, data.MyApprovalCount, data.RevisionWaitingCount, data.FollowUpCount).ShouldBe((1, 1, 1, 1));
        var application = data.PriorityApplications.ShouldHaveSingleItem();
        (application.Id, application.ApplicantName, application.ApprovalTypeCode, application.ProjectLeaderAssignmentCount).ShouldBe((assigned.Id, "Ada Søker", "TG", 1));
        // Tasks are grouped by checklist id and come back in their Order.
        tasks[checklist.Id].Select(task => $"{task.Description}:{task.CompletedAt.HasValue}").ShouldBe(["Oppgave 1:True", "Oppgave 2:False"]);
    }

    [Theory]
    [InlineData(ProjectLeaderRevisionAssignmentRole.RL, 30, "overdue openSoon waiting underRevision plain")]
    [InlineData(ProjectLeaderRevisionAssignmentRole.RL, 5, "overdue waiting openSoon underRevision plain")]
    [InlineData(ProjectLeaderRevisionAssignmentRole.QA, 30, "assured")]
    public async Task GetProjectLeaderRevisionPageAsync_ListsTheRolesApprovalsByPriority_OpenChecklistsNearExpiryRankingHighWithinTheSeverityWindow(
        ProjectLeaderRevisionAssignmentRole role, int highSeverityWindowDays, string expected)
    {
        // Mapping ids to names lets the expected order be written as one space-separated string.
        var names = SeedRevisionList();
        // The window sets how far ahead an open checklist's expiry still ranks it high. At 30
        // days, openSoon (expiring in 10) ranks before waiting; at 5 days it falls behind it.
        // Overdue stays first either way, and the approval with the completed checklist is not
        // listed for RL. QA lists only the assured approval.
        var sut = _seed.Sut<IProjectLeaderRevisionListQuery>(options => options.HighSeverityWindowDays = highSeverityWindowDays);

        var page = await sut.GetProjectLeaderRevisionPageAsync(Now, ReadingAll(_seed.Leader), Params(role, page: 1, pageSize: 10), TestContext.Current.CancellationToken);

        string.Join(" ", page.Rows.Select(row => names[row.Approval.Id])).ShouldBe(expected);
    }

    [Fact]
    public async Task GetProjectLeaderRevisionPageAsync_CountsTypes_FiltersByType_PagesAndGivesTheChecklistDetail()
    {
        var names = SeedRevisionList();
        var sut = _seed.Sut<IProjectLeaderRevisionListQuery>();
        var cancellationToken = TestContext.Current.CancellationToken;

        // Page 2 of size 2 holds the third and fourth rows of the order seen at a 30-day window,
        // "waiting underRevision".
        var second = await sut.GetProjectLeaderRevisionPageAsync(Now, ReadingAll(_seed.Leader), Params(ProjectLeaderRevisionAssignmentRole.RL, page: 2, pageSize: 2), cancellationToken);
        var first = await sut.GetProjectLeaderRevisionPageAsync(Now, ReadingAll(_seed.Leader), Params(ProjectLeaderRevisionAssignmentRole.RL, page: 1, pageSize: 1), cancellationToken);
        // The type code " PS " is expected to match after trimming, leaving only the plain
        // certificate.
        var certificates = await sut.GetProjectLeaderRevisionPageAsync(Now, ReadingAll(_seed.Leader), Params(ProjectLeaderRevisionAssignmentRole.RL, page: 1, pageSize: 10, " PS "), cancellationToken);

        second.TotalCount.ShouldBe(5);
        // Type counts cover all five RL rows (one PS, four TG) and do not depend on the page.
        second.ApprovalTypeCounts.ShouldBe([new("PS", 1), new("TG", 4)]);
        string.Join(" ", second.Rows.Select(row => names[row.Approval.Id])).ShouldBe("waiting underRevision");
        var overdue = first.Rows.ShouldHaveSingleItem();
        // The task due three days ago makes OverdueTasks 1, and both of the checklist's tasks are
        // listed.
        overdue.Approval.HasAnyChecklist.ShouldBeTrue();
        overdue.ChecklistDetail!.Sections.ShouldHaveSingleItem().OverdueTasks.ShouldBe(1);
        overdue.ChecklistDetail.Tasks.Count.ShouldBe(2);
        (certificates.TotalCount, names[certificates.Rows.ShouldHaveSingleItem().Approval.Id]).ShouldBe((1, "plain"));
    }

    [Fact]
    public async Task DashboardHomeQuery_GetProjectLeaderRevisionListPageDataAsync_ListsRenewalsRevisionsOpenChecklistsAndTheLeadersApprovalsWithoutChecklist()
    {
        var names = SeedRevisionList();
        // The colleague's approval with a renewal intent is expected in the leader's list as well.
        var renewal = _seed.Approval(60, approval => { approval.RevisionOfficer = _seed.Colleague; approval.RenewalIntent = RenewalIntent.Renewal; });
        _seed.Save();
        // Added after SeedRevisionList returned, once Save has given the approval its id.
        names[renewal.Id] = "renewal";
        var sut = _seed.Sut<IDashboardHomeQuery>();

        var page = await sut.GetProjectLeaderRevisionListPageDataAsync(Params(ProjectLeaderRevisionAssignmentRole.RL, page: 1, pageSize: 10), Now, ReadingAll(_seed.Leader), TestContext.Current.CancellationToken);

        // This list mixes RL and QA rows, seven in all, and here waiting sorts after plain, unlike
        // on the revision page. The approval with the completed checklist is again absent.
        string.Join(" ", page.Rows.Select(row => names[row.Approval.Id])).ShouldBe("overdue openSoon renewal underRevision plain waiting assured");
        page.TotalCount.ShouldBe(7);
        // The first row is the overdue approval, whose checklist detail holds both tasks.
        page.Rows[0].ChecklistDetail!.Tasks.Count.ShouldBe(2);
    }

    public void Dispose() => _seed.Dispose();

    /// <summary>
    /// Builds page parameters. ApprovalTypeCode stays null unless a type filter is wanted.
    /// </summary>
    private static ProjectLeaderRevisionListPageParams Params(ProjectLeaderRevisionAssignmentRole role, int page, int pageSize, string? approvalTypeCode = null) =>
        new() { AssignmentRole = role, Page = page, PageSize = pageSize, ApprovalTypeCode = approvalTypeCode };

    // The leader's revision list: as revision officer, an open checklist with an overdue task (due in 200 days), an open checklist
    // due in 10 days, one waiting for reply, one under revision, a plain certificate without checklist and one whose checklist
    // is completed; as quality assurer one more.
    private Dictionary<int, string> SeedRevisionList()
    {
        var leader = _seed.Leader;
        var overdue = _seed.Approval(200, approval => approval.RevisionOfficer = leader);
        var openSoon = _seed.Approval(10, approval => approval.RevisionOfficer = leader);
        var waiting = _seed.Approval(100, approval => { approval.RevisionOfficer = leader; approval.RenewalSentDate = Now.AddDays(-20); });
        var underRevision = _seed.Approval(300, approval => { approval.RevisionOfficer = leader; approval.UnderRevision = true; });
        var plain = _seed.Approval(50, approval => { approval.RevisionOfficer = leader; approval.ApprovalTypeId = ApprovalTypeId.ProductCertificate; });
        var completed = _seed.Approval(5, approval => approval.RevisionOfficer = leader);
        var assured = _seed.Approval(150, approval => approval.QualityAssurer = leader);
        // The task three days late and not done makes this checklist overdue. The other task is
        // due in 10 days.
        _seed.Checklist(overdue, completed: false, (-3, false), (10, false));
        // openSoon's only task is due in three days.
        _seed.Checklist(openSoon, completed: false, (3, false));
        // A completed checklist with its task done, so this approval has no open checklist.
        _seed.Checklist(completed, completed: true, (-3, true));
        _seed.Save();
        // Built after Save, because the ids are only filled in by then.
        return new Dictionary<int, string>
        {
            [overdue.Id] = "overdue", [openSoon.Id] = "openSoon", [waiting.Id] = "waiting", [underRevision.Id] = "underRevision",
            [plain.Id] = "plain", [completed.Id] = "completed", [assured.Id] = "assured"
        };
    }
}
