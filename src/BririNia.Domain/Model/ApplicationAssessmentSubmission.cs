/*
 * One assessment within an application's internal workflow, linked to a project leader assignment
 * and an author employee, with a revision number, rationale and optional conditions and evidence
 * references.
 */
namespace BririNia.Domain.Model;

public class ApplicationAssessmentSubmission
{
    public Guid Id { get; set; }

    public Guid ApplicationSubmissionId { get; set; }
    public ApplicationInternalWorkflow Workflow { get; set; }

    public int ProjectLeaderId { get; set; }
    public ApplicationSubmissionProjectLeaderAssignment Assignment { get; set; }

    public int Revision { get; set; }

    public int AuthorEmployeeId { get; set; }
    public Employee AuthorEmployee { get; set; }

    public string Rationale { get; set; }
    public string? Conditions { get; set; }
    public string? EvidenceReferences { get; set; }
}
