using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Applications.Workflow;

// The work queue's page and filters. View: "MyActions" (the default), "Waiting" or "Handled".
public sealed record ApplicationWorkflowQueueQuery
{
    public string View { get; init; } = "MyActions";
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 25;
    public bool IncludeHandled { get; init; }
    public string? Search { get; init; }
    public ApplicationInternalWorkflowStage? Stage { get; init; }
    public ApplicationWorkflowTaskState? TaskState { get; init; }
    public DateOnly? DueBefore { get; init; }
    public ApplicationWorkflowDeadlineFilter? Deadline { get; init; }
}

public enum ApplicationWorkflowDeadlineFilter
{
    Overdue,
    DueToday,
    NoDueDate
}

// Who reads the queue: the employee, what they may read and the roles that make tasks theirs.
public sealed record ApplicationWorkflowQueueActor(
    int EmployeeId,
    ApplicationReadAccessScope AccessScope,
    bool WorkflowEnabled,
    bool IsSic,
    bool IsResearchLeader,
    bool IsProjectLeader);
