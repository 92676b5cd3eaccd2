/*
 * Home dashboard data for a head of research: project leaders, revision rows and priority
 * applications.
 */
namespace BririNia.Application.Features.Dashboard;

public sealed record HeadOfResearchDashboardHomeData(
    List<HeadOfResearchProjectLeaderRow> ProjectLeaders,
    List<RevisionRow> RevisionRows,
    List<DashboardPriorityApplicationRow> PriorityApplications);
