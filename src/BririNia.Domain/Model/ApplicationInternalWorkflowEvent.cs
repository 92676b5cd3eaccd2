/*
 * Records one entry in an internal workflow's history: its type, the optional acting employee,
 * when it happened, and optional reason, correlation, idempotency and rule fields.
 */
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class ApplicationInternalWorkflowEvent
{
    public int Id { get; set; }

    public Guid ApplicationSubmissionId { get; set; }
    public ApplicationInternalWorkflow Workflow { get; set; }

    public ApplicationInternalWorkflowEventType EventType { get; set; }

    public int? ActorEmployeeId { get; set; }
    public Employee? ActorEmployee { get; set; }

    public DateTime CreatedAt { get; set; }

    public string? Reason { get; set; }
    public string? CorrelationId { get; set; }
    public string? IdempotencyKey { get; set; }
    public string? RuleId { get; set; }
    public string? RuleVersion { get; set; }
}
