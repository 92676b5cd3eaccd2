/*
 * Holds one research recommendation made in a workflow round: author, outcome, summary, optional
 * conditions and the assessment revisions it drew on, plus the data and evidence versions seen and
 * flags for invalidation and supersession.
 */
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class ApplicationResearchRecommendation
{
    public int Id { get; set; }

    public Guid ApplicationSubmissionId { get; set; }
    public ApplicationInternalWorkflow Workflow { get; set; }

    public int Round { get; set; }

    public int AuthorEmployeeId { get; set; }
    public Employee AuthorEmployee { get; set; }

    public ApplicationResearchRecommendationOutcome Outcome { get; set; }

    public string Summary { get; set; }
    /// <summary>
    /// Non-blank Conditions make ValidateHandoff demand acknowledgement when this is the current
    /// recommendation.
    /// </summary>
    public string? Conditions { get; set; }
    public string IncludedAssessmentRevisionIds { get; set; }
    public string? ExcludedAssignments { get; set; }

    public int ReviewedDataVersion { get; set; }
    public int EvidenceRevision { get; set; }

    public bool IsInvalidated { get; set; }
    public bool IsSuperseded { get; set; }
}
