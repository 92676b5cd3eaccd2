/*
 * Row of the revision portfolio list: approval identity, type and holder, validity and renewal
 * dates, renewal intent, revision state and comment. It also holds the assigned head of research,
 * revision officer, quality assurer and control project manager, plus the routing mode and two
 * status flags.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ProductApprovals;

public class ProductApprovalRevisionPortfolioListDto
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string? Name { get; set; }
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public string? HolderName { get; set; }
    public DateTime? ValidToDate { get; set; }
    public DateTime? RenewalSentDate { get; set; }
    public DateTime? RenewalRecvDate { get; set; }
    public RenewalIntent? RenewalIntent { get; set; }
    public bool UnderRevision { get; set; }
    public string? RevisionPortfolioComment { get; set; }
    /// <summary>
    /// Each assigned role is a nullable id and name pair; the control project manager is listed
    /// beside ControlProjectId.
    /// </summary>
    public int? HeadOfResearchId { get; set; }
    public string? HeadOfResearchName { get; set; }
    public int? RevisionOfficerId { get; set; }
    public string? RevisionOfficerName { get; set; }
    public int? QualityAssurerId { get; set; }
    public string? QualityAssurerName { get; set; }
    public int? ControlProjectId { get; set; }
    public int? ControlProjectManagerId { get; set; }
    public string? ControlProjectManagerName { get; set; }
    public RevisionPortfolioRoutingMode RevisionPortfolioRoutingMode { get; set; }
    /// <summary>
    /// Plain settable flags with no logic in this class.
    /// </summary>
    public bool IsWaitingForResponse { get; set; }
    public bool IsExpired { get; set; }
}
