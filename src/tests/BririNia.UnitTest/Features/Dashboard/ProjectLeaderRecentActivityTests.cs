/*
 * Checks that the recent-activity query returns the approvals a leader is tied to as approval
 * officer, as revision officer or through a project they lead, newest audited change first, and
 * leaves out approvals tied only to a colleague. Three saves separated by short waits give the
 * approvals distinct audit times.
 */
using BririNia.Application.Features.Dashboard;
using BririNia.Persistence.Model.Entities;
using BririNia.UnitTest.TestSupport;
using Shouldly;
using static BririNia.UnitTest.Features.Dashboard.DashboardSeed;

namespace BririNia.UnitTest.Features.Dashboard;

// The seed's CertContext is made while the audit trail is on, so that its saves leave AuditEvent rows.
[Collection(AuditTrailCollection.Name)]
public class ProjectLeaderRecentActivityTests
{
    [Fact]
    public async Task GetRecentActivityAsync_ListsTheLeadersApprovalsByTheirLatestAuditedChange()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        using var auditTrail = new AuditTrail();
        using var seed = new DashboardSeed();
        var leader = seed.Leader;
        var asOfficer = seed.Approval(100, approval => approval.ApprovalOfficer = leader);
        var asRevisionOfficer = seed.Approval(100, approval => approval.RevisionOfficer = leader);
        var asProjectLeader = seed.Approval(100, approval => approval.ControlProject = seed.LeadersProject);
        // Tied only to the colleague, so it must not appear in the result.
        seed.Approval(100, approval => approval.RevisionOfficer = seed.Colleague);
        seed.Save();
        // The wait keeps each later save's audit time after the one before, so the expected order
        // does not hang on two saves landing on the same tick.
        await Task.Delay(20, cancellationToken);
        // Editing the revision-officer approval moves it ahead of the officer approval, whose only
        // audited change is its creation.
        seed.Db.ProductApprovals.Single(approval => approval.Id == asRevisionOfficer.Id).Comment = "Oppdatert";
        seed.Save();
        await Task.Delay(20, cancellationToken);
        // A new document on the project-leader approval is expected to count as that approval's
        // latest change, which puts it first even though the approval row itself is not edited.
        seed.Db.ApprovalDocuments.Add(new ApprovalDocument { ApprovalId = asProjectLeader.Id, FileName = "rapport.pdf", Language = new DocumentLanguage { Name = "Norsk" } });
        seed.Save();

        var activity = await seed.Sut<IProjectLeaderRecentActivityQuery>().GetRecentActivityAsync(ReadingAll(leader), cancellationToken);

        activity.Select(row => (row.ApprovalId, row.Context)).ShouldBe(
        [
            (asProjectLeader.Id, ProjectLeaderRecentActivityContext.ProjectLeader),
            (asRevisionOfficer.Id, ProjectLeaderRecentActivityContext.RevisionOfficer),
            (asOfficer.Id, ProjectLeaderRecentActivityContext.ApprovalOfficer)
        ]);
        // The first row carries its approval's type code, and its time is later than the second
        // row's, so the list runs newest first.
        activity[0].ApprovalTypeCode.ShouldBe("TG");
        activity[0].OccurredAtUtc.ShouldBeGreaterThan(activity[1].OccurredAtUtc);
    }
}
