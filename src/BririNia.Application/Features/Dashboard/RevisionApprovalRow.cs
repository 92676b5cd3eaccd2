/*
 * The approval facts behind a revision row: identity, holder, valid-to date, renewal intent,
 * revision and reply flags, and the revision officer, quality assurer and control project manager
 * by id and name. RevisionRow reads ValidToDate for days to expiry and its expiry checks.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Dashboard;

public sealed class RevisionApprovalRow
{
    public int Id { get; set; }
    public string? ApprovalTypeCode { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? HolderName { get; set; }
    public DateTime? ValidToDate { get; set; }
    public RenewalIntent? RenewalIntent { get; set; }
    public bool UnderRevision { get; set; }
    public bool IsWaitingForReply { get; set; }
    public bool HasAnyChecklist { get; set; }
    public int? RevisionOfficerId { get; set; }
    public string? RevisionOfficerName { get; set; }
    public int? QualityAssurerId { get; set; }
    public string? QualityAssurerName { get; set; }
    public int? ControlProjectManagerId { get; set; }
    public string? ControlProjectManagerName { get; set; }
}
