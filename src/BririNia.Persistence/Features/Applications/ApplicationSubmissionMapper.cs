/*
 * Turns a loaded application submission into its detail DTO in memory. The related company,
 * processed approval, head of research and archiving employee are flattened into names and
 * numbers, and product groups and attachments are copied into small records. It works on whatever
 * the caller loaded, and any navigation left unloaded comes out as a null name.
 */
using BririNia.Application.Features.Applications;
using BririNia.Domain.Model;

namespace BririNia.Persistence.Features.Applications;

/// <summary>
/// Holds no state and queries nothing: MapDetail reads only the entity graph it is given. Product
/// groups are sorted by ProductGroupId, so ids 7 and 3 come out as 3 then 7. Attachments keep the
/// order of the loaded collection.
/// </summary>
internal static class ApplicationSubmissionMapper
{
    // Maps a submission loaded with its company, applicant, head of research, archiving employee, processed approval,
    // product groups and attachments (ApplicationReviewWorkflowRepository.LoadTrackedAsync).
    internal static ApplicationSubmissionDetailDto MapDetail(ApplicationSubmission submission) => new()
    {
        Id = submission.Id,
        SubmissionNumber = submission.SubmissionNumber,
        ApprovalTypeId = submission.ApprovalTypeId,
        PersonApprovalSubtype = submission.PersonApprovalSubtype,
        Status = submission.Status,
        SubmittedAt = submission.SubmittedAt,
        CompanyId = submission.CompanyId,
        CompanyName = submission.Company?.Name,
        ApplicantName = submission.ApplicantName,
        ApplicantEmail = submission.ApplicantEmail,
        ApplicantPersonId = submission.ApplicantPersonId,
        ProcessedApprovalId = submission.ProcessedApprovalId,
        ProcessedApprovalNumber = submission.ProcessedApproval?.Number,
        SpecialistAreas = submission.SpecialistAreas,
        AssignedHeadOfResearchId = submission.AssignedHeadOfResearchId,
        AssignedHeadOfResearchName = submission.AssignedHeadOfResearch?.Name,
        AssignedAt = submission.AssignedAt,
        LastForwardedAt = submission.LastForwardedAt,
        ArchivedAt = submission.ArchivedAt,
        ArchivedByEmployeeId = submission.ArchivedByEmployeeId,
        ArchivedByEmployeeName = submission.ArchivedByEmployee?.Name,
        WorkflowVersion = submission.WorkflowVersion,
        ProductGroups = submission.ProductGroups
            .OrderBy(link => link.ProductGroupId)
            .Select(link => new ApplicationSubmissionProductGroupDto(link.ProductGroupId, link.ProductGroup?.Name))
            .ToList(),
        Attachments = submission.Attachments
            .Select(attachment => new ApplicationSubmissionAttachmentDto(
                attachment.Id,
                attachment.FileName,
                attachment.ContentType,
                attachment.SizeBytes))
            .ToList()
    };
}
