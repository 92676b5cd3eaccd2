/*
 * One page of the application work queue: the page's items, the total count across all pages, the
 * page and page size that were asked for, and the counts of every view. Each item carries its
 * stage, its tasks with the next one picked out, its assessment counts and what the actor may do
 * on it.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Applications.Workflow;

public sealed record ApplicationWorkflowQueueResult(
    IReadOnlyList<ApplicationWorkflowQueueItemDto> Items,
    int TotalCount,
    int Page,
    int PageSize,
    ApplicationWorkflowQueueCounts Counts);

/// <summary>
/// One count per view of ApplicationWorkflowQueueQuery, so the view tabs can show their sizes on
/// any page.
/// </summary>
public sealed record ApplicationWorkflowQueueCounts(int MyActions, int Waiting, int Handled);

public sealed record ApplicationWorkflowQueueItemDto(
    Guid Id,
    string SubmissionNumber,
    string? CompanyName,
    ApplicationInternalWorkflowStage Stage,
    ApplicationWorkflowTaskDto? NextTask,
    IReadOnlyList<ApplicationWorkflowTaskDto> Tasks,
    int RequiredAssessments,
    int BlockedAssessments,
    int? HeadOfResearchId,
    string? HeadOfResearchName,
    bool WorkflowInitialized,
    IReadOnlyList<ApplicationWorkflowCapability> Capabilities,
    ApplicationStatus Status,
    DateTime? ArchivedAt);

public sealed record ApplicationWorkflowTaskDto(
    int Id,
    ApplicationWorkflowTaskType Type,
    ApplicationWorkflowTaskState State,
    int? AssignedEmployeeId,
    string? AssignedEmployeeName,
    Guid? AssessmentId,
    Guid? FollowUpId,
    DateTime? DueAt);

// What an actor may do on an application beyond its tasks.
public enum ApplicationWorkflowCapability
{
}
