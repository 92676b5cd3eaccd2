namespace BririNia.Application.Features.Dashboard;

// The revision list of the approvals the employee is revision leader (RL) or quality assurer (QA) for.
public enum ProjectLeaderRevisionAssignmentRole
{
    RL,
    QA
}
