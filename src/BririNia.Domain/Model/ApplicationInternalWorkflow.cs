/*
 * Tracks the internal review of one application submission and owns its tasks, recommendations,
 * assessment submissions, follow-ups, attachments, events and command receipts. The Reviewed
 * fields hold the data the reviewers worked from, with ReviewedDataVersion and EvidenceRevision as
 * counters. ValidateHandoff is a guard run before handoff: the caller passes the recommendation id
 * and evidence revision it last saw, and the method throws ApplicationWorkflowException if either
 * has moved or if required conditions were not acknowledged.
 */
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class ApplicationInternalWorkflow
{
    /// <summary>
    /// Acts as both the key and the link to ApplicationSubmission; the workflow has no separate Id.
    /// </summary>
    public Guid ApplicationSubmissionId { get; set; }
    public ApplicationSubmission ApplicationSubmission { get; set; }

    public ApplicationInternalWorkflowStage Stage { get; set; }
    public ApplicationWorkflowInitializationOrigin InitializationOrigin { get; set; }

    public string? ReviewedCompanyName { get; set; }
    public string? ReviewedCompanyOrganizationNumber { get; set; }
    public int? ReviewedCompanyId { get; set; }
    public string? ReviewedClassification { get; set; }
    public string? ReviewedProductType { get; set; }
    public string? ReviewedProductGroupIds { get; set; }
    public ApprovalTypeId? ReviewedApprovalTypeId { get; set; }
    public int ReviewedDataVersion { get; set; }

    public int EvidenceRevision { get; set; }

    /// <summary>
    /// Null when no recommendation is current; ValidateHandoff compares this id directly with the
    /// caller's expectation.
    /// </summary>
    public int? CurrentRecommendationId { get; set; }
    public ApplicationResearchRecommendation? CurrentRecommendation { get; set; }

    public IList<ApplicationWorkflowTask> Tasks { get; set; } = new List<ApplicationWorkflowTask>();
    public IList<ApplicationResearchRecommendation> Recommendations { get; set; } = new List<ApplicationResearchRecommendation>();
    public IList<ApplicationAssessmentSubmission> AssessmentSubmissions { get; set; } = new List<ApplicationAssessmentSubmission>();
    public IList<ApplicationInternalFollowUp> FollowUps { get; set; } = new List<ApplicationInternalFollowUp>();
    public IList<ApplicationInternalAttachment> Attachments { get; set; } = new List<ApplicationInternalAttachment>();
    public IList<ApplicationInternalWorkflowEvent> Events { get; set; } = new List<ApplicationInternalWorkflowEvent>();
    public IList<ApplicationWorkflowCommandReceipt> CommandReceipts { get; set; } = new List<ApplicationWorkflowCommandReceipt>();

    /// <summary>
    /// Throws on the first failed check, in the order recommendation, evidence, conditions, so the
    /// caller sees one message at a time. A null expectedRecommendationId matches only a null
    /// current recommendation.
    /// </summary>
    public void ValidateHandoff(int? expectedRecommendationId, int? expectedEvidenceVersion, bool conditionsAcknowledged)
    {
        if (CurrentRecommendationId != expectedRecommendationId)
        {
            throw new ApplicationWorkflowException("The current recommendation changed. Refresh and review the application again.");
        }

        // Comparing int with int? is lifted, so a null expectedEvidenceVersion never equals the
        // stored value and always throws here. Example: EvidenceRevision 3 with expected 2 throws;
        // expected 3 passes.
        if (EvidenceRevision != expectedEvidenceVersion)
        {
            throw new ApplicationWorkflowException("The application evidence changed. Refresh and review the application again.");
        }

        // Acknowledgement is needed only when the loaded current recommendation has non-blank
        // Conditions; a null navigation counts as having none.
        if (!conditionsAcknowledged && !string.IsNullOrWhiteSpace(CurrentRecommendation?.Conditions))
        {
            throw new ApplicationWorkflowException("The recommendation conditions must be acknowledged.");
        }
    }
}
