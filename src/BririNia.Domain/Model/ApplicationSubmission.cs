/*
 * Represents one submitted application: its number, approval type, status, raw JSON payload with
 * schema version, applicant and company links, and the approval it produced. Most methods
 * overwrite one or two fields with the values passed in and nothing is saved by them. The handoff
 * completion records the approval id, sets the status to Accepted, bumps WorkflowVersion and
 * appends a history event. The internal workflow and the person workflow navigations are both
 * optional.
 */
using System.ComponentModel.DataAnnotations.Schema;
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class ApplicationSubmission
{
    public Guid Id { get; set; }

    public string SubmissionNumber { get; set; }

    public ApprovalTypeId ApprovalTypeId { get; set; }
    public string? PersonApprovalSubtype { get; set; }

    public ApplicationStatus Status { get; set; }

    public DateTime SubmittedAt { get; set; }

    /// <summary>
    /// The submitted form as raw JSON; PayloadSchemaVersion tells a reader which layout to parse.
    /// </summary>
    public string PayloadJson { get; set; }
    public int PayloadSchemaVersion { get; set; }

    public string? ContractPdfPath { get; set; }

    public int? CompanyId { get; set; }
    public Company? Company { get; set; }

    public string? ApplicantName { get; set; }
    public string? ApplicantEmail { get; set; }
    public int? ApplicantPersonId { get; set; }
    /// <summary>
    /// Names ApplicantPersonId as the foreign key explicitly, since the navigation name Applicant
    /// does not match the id property's name.
    /// </summary>
    [ForeignKey(nameof(ApplicantPersonId))]
    public Person? Applicant { get; set; }

    public int? ProcessedApprovalId { get; set; }
    public Approval? ProcessedApproval { get; set; }

    public string? SpecialistAreas { get; set; }

    public int? AssignedHeadOfResearchId { get; set; }
    public Employee? AssignedHeadOfResearch { get; set; }
    public DateTime? AssignedAt { get; set; }
    public DateTime? LastForwardedAt { get; set; }

    public DateTime? ArchivedAt { get; set; }
    public int? ArchivedByEmployeeId { get; set; }
    public Employee? ArchivedByEmployee { get; set; }

    /// <summary>
    /// Incremented by one on each CompleteHandoff call, for example 4 becomes 5.
    /// </summary>
    public int WorkflowVersion { get; set; }

    public ApplicationInternalWorkflow? InternalWorkflow { get; set; }
    public PersonApplicationWorkflow? PersonWorkflow { get; set; }

    public IList<ApplicationSubmissionAttachment> Attachments { get; set; } = new List<ApplicationSubmissionAttachment>();
    public IList<ApplicationSubmissionProductGroup> ProductGroups { get; set; } = new List<ApplicationSubmissionProductGroup>();
    public IList<ApplicationSubmissionProjectLeaderAssignment> ProjectLeaderAssignments { get; set; } = new List<ApplicationSubmissionProjectLeaderAssignment>();
    public IList<ApplicationSubmissionWorkflowEvent> WorkflowEvents { get; set; } = new List<ApplicationSubmissionWorkflowEvent>();

    public void UpdateReviewMetadata(ApprovalTypeId approvalTypeId, string? specialistAreas)
    {
        ApprovalTypeId = approvalTypeId;
        SpecialistAreas = specialistAreas;
    }

    /// <summary>
    /// Overwrites any earlier assignment; LastForwardedAt stays as it was until
    /// MarkForwardingSucceeded sets it.
    /// </summary>
    public void AssignForForwarding(int headOfResearchId, DateTime assignedAt)
    {
        AssignedHeadOfResearchId = headOfResearchId;
        AssignedAt = assignedAt;
    }

    public void MarkForwardingSucceeded(DateTime forwardedAt)
    {
        LastForwardedAt = forwardedAt;
    }

    public void Archive(int employeeId, DateTime archivedAt)
    {
        ArchivedAt = archivedAt;
        ArchivedByEmployeeId = employeeId;
    }

    /// <summary>
    /// Clears both archive fields together, so when only Archive and Restore set them they are null
    /// or non-null as a pair.
    /// </summary>
    public void Restore()
    {
        ArchivedAt = null;
        ArchivedByEmployeeId = null;
    }

    /// <summary>
    /// Does not look at the current Status or an earlier ProcessedApprovalId, so a second call
    /// replaces the approval id and adds another event.
    /// </summary>
    public void CompleteHandoff(int actorEmployeeId, int approvalId, string? note, DateTime completedAt)
    {
        ProcessedApprovalId = approvalId;
        Status = ApplicationStatus.Accepted;
        WorkflowVersion += 1;
        // The new event has no recipients and is added to the in-memory list; its time is the
        // caller's completedAt, not the clock.
        WorkflowEvents.Add(new ApplicationSubmissionWorkflowEvent
        {
            ApplicationSubmissionId = Id,
            ActorEmployeeId = actorEmployeeId,
            CreatedAt = completedAt,
            Comment = note
        });
    }
}
