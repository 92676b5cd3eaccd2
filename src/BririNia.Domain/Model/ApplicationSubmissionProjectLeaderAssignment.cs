/*
 * Assigns one project leader to a submission, with who assigned them, whether they are required
 * and the state of their assessment. AssessmentState is a non-nullable enum, so it holds a value
 * even when AssessmentId is null.
 */
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class ApplicationSubmissionProjectLeaderAssignment
{
    public Guid ApplicationSubmissionId { get; set; }
    public ApplicationSubmission ApplicationSubmission { get; set; }

    public int ProjectLeaderId { get; set; }
    public Employee ProjectLeader { get; set; }

    public int? AssignedByEmployeeId { get; set; }
    public Employee? AssignedByEmployee { get; set; }

    public bool IsRequired { get; set; }

    public Guid? AssessmentId { get; set; }
    public ApplicationAssessmentState AssessmentState { get; set; }

    public IList<ApplicationAssessmentSubmission> AssessmentSubmissions { get; set; } = new List<ApplicationAssessmentSubmission>();
}
