/*
 * Approval, optional holder and section identifiers for storing a section's attachments.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public sealed record RevisionChecklistAttachmentStorageContext(
    int ApprovalId,
    string ApprovalNumber,
    int? HolderId,
    string? HolderName,
    int SectionId);
