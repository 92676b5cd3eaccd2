/*
 * Project leader home dashboard: revision rows, four counts and the priority applications.
 */
namespace BririNia.Application.Features.Dashboard;

public sealed record ProjectLeaderDashboardHomeData(
    List<RevisionRow> RevisionRows,
    int RevisionApprovalCount,
    int MyApprovalCount,
    int RevisionWaitingCount,
    int FollowUpCount,
    List<DashboardPriorityApplicationRow> PriorityApplications);
