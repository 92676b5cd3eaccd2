namespace BririNia.Application.Features.Dashboard;

// Why an approval stands in the project leader's recent activity.
public enum ProjectLeaderRecentActivityContext
{
    ApprovalOfficer,
    RevisionOfficer,
    ProjectLeader
}
