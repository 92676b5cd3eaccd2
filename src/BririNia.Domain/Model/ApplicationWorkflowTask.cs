/*
 * Describes one task in an internal workflow: type and state, round, generation and version
 * counters, the employee or role it is assigned to, and optional links to an assessment or
 * follow-up. DueAt, CompletedAt, PolicyVersion and WaitingReason are all optional.
 */
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class ApplicationWorkflowTask
{
    public int Id { get; set; }

    public Guid ApplicationSubmissionId { get; set; }
    public ApplicationInternalWorkflow Workflow { get; set; }

    public ApplicationWorkflowTaskType Type { get; set; }
    public ApplicationWorkflowTaskState State { get; set; }

    public int Round { get; set; }
    public int Generation { get; set; }
    public int Version { get; set; }

    public int? AssignedEmployeeId { get; set; }
    public Employee? AssignedEmployee { get; set; }
    public string? AssignedRole { get; set; }

    public Guid? AssessmentId { get; set; }
    public Guid? FollowUpId { get; set; }

    public DateTime? DueAt { get; set; }
    public DateTime? CompletedAt { get; set; }

    public string? PolicyVersion { get; set; }
    public string? WaitingReason { get; set; }
}
