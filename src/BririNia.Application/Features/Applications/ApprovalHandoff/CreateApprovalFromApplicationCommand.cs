using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Applications.ApprovalHandoff;

// Creates the approval case of a reviewed application; OperationId makes a repeat return the first result.
public sealed record CreateApprovalFromApplicationCommand
{
    public Guid ApplicationSubmissionId { get; init; }
    public string OperationId { get; init; } = string.Empty;
    public int ExpectedWorkflowVersion { get; init; }
    public int? ExpectedRecommendationId { get; init; }
    public int? ExpectedEvidenceVersion { get; init; }
    public bool ConditionsAcknowledged { get; init; }
    public string? TransferredApprovalNote { get; init; }
    public ApplicationApprovalDraft ProductApproval { get; init; } = new();
}

// The approval case to create: an unissued case under work.
public sealed record ApplicationApprovalDraft
{
    public ApprovalTypeId ApprovalTypeId { get; init; }
    public int ApprovalStatusId { get; init; }
    public int? HolderId { get; init; }
    public DateTime? IssuedDate { get; init; }
    public DateTime? ValidToDate { get; init; }
    public DateTime? CertificateExpirationDate { get; init; }
    public IReadOnlyList<ApplicationApprovalDraftProductGroup>? ProductGroups { get; init; }
}

public sealed record ApplicationApprovalDraftProductGroup(int ProductGroupId);
