/*
 * Carries a full application submission out of the review workflow. UpdateReviewMetadataAsync,
 * AssignForForwardingAsync, ArchiveAsync and RestoreAsync all return it, or null. Most references
 * come as a nullable id beside a nullable display name or number. The product group and attachment
 * lists start empty, and the two records at the end give the short form of a group and of an
 * attachment, with the size in bytes as a long.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Applications;

// A submission as the review workflow returns it, with the references it loads (company, applicant, head of research,
// archiving employee, processed approval, product groups, attachments).
public sealed class ApplicationSubmissionDetailDto
{
    public Guid Id { get; set; }
    public string SubmissionNumber { get; set; } = string.Empty;
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public string? PersonApprovalSubtype { get; set; }
    public ApplicationStatus Status { get; set; }
    public DateTime SubmittedAt { get; set; }
    public int? CompanyId { get; set; }
    public string? CompanyName { get; set; }
    public string? ApplicantName { get; set; }
    public string? ApplicantEmail { get; set; }
    /// <summary>
    /// ApplicantPersonId is nullable beside ApplicantName and ApplicantEmail, so an applicant can
    /// be described without a person id.
    /// </summary>
    public int? ApplicantPersonId { get; set; }
    public int? ProcessedApprovalId { get; set; }
    public string? ProcessedApprovalNumber { get; set; }
    public string? SpecialistAreas { get; set; }
    public int? AssignedHeadOfResearchId { get; set; }
    public string? AssignedHeadOfResearchName { get; set; }
    public DateTime? AssignedAt { get; set; }
    public DateTime? LastForwardedAt { get; set; }
    public DateTime? ArchivedAt { get; set; }
    public int? ArchivedByEmployeeId { get; set; }
    public string? ArchivedByEmployeeName { get; set; }
    /// <summary>
    /// WorkflowVersion is a plain int set by whoever fills the DTO.
    /// </summary>
    public int WorkflowVersion { get; set; }
    public List<ApplicationSubmissionProductGroupDto> ProductGroups { get; set; } = [];
    public List<ApplicationSubmissionAttachmentDto> Attachments { get; set; } = [];
}

public sealed record ApplicationSubmissionProductGroupDto(int Id, string? Name);

public sealed record ApplicationSubmissionAttachmentDto(Guid Id, string FileName, string ContentType, long SizeBytes);
