/*
 * Holds one follow-up raised inside an application's internal workflow: who asked for it, who
 * coordinates it and which reviewer it targets, plus contact details, the review outcome and its
 * own EvidenceRevision and Version counters.
 */
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class ApplicationInternalFollowUp
{
    public Guid Id { get; set; }

    /// <summary>
    /// The workflow is keyed by the submission's id, so this one value links the follow-up to both
    /// the submission and its workflow.
    /// </summary>
    public Guid ApplicationSubmissionId { get; set; }
    public ApplicationInternalWorkflow Workflow { get; set; }

    public ApplicationInternalFollowUpState State { get; set; }

    public string Reason { get; set; }
    public string? Question { get; set; }

    public int RequestingEmployeeId { get; set; }
    public Employee RequestingEmployee { get; set; }

    public int? CoordinatorEmployeeId { get; set; }
    public Employee? CoordinatorEmployee { get; set; }

    public int? TargetReviewerEmployeeId { get; set; }
    public Employee? TargetReviewerEmployee { get; set; }

    /// <summary>
    /// Kept as one nullable string rather than a related collection, so any list of ids lives
    /// inside the text.
    /// </summary>
    public string? AffectedAssessmentIds { get; set; }

    public string? ContactChannel { get; set; }
    public string? ContactReference { get; set; }
    public DateTime? ContactedAt { get; set; }
    public DateTime? NextFollowUpAt { get; set; }
    public string? ReceivedNote { get; set; }

    public string? ReviewOutcome { get; set; }
    public string? ReviewReason { get; set; }

    public int EvidenceRevision { get; set; }
    public int Version { get; set; }
}
