/*
 * Row of the approval control list: approval identity and type, holder, status, and validity end.
 * It also holds the ids and names of the assigned research, revision, quality and control project
 * people, plus the routing mode with its reason and four issue flags.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ProductApprovals.ApprovalControl;

public class ApprovalControlListRowDto
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string? Name { get; set; }
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public string? HolderName { get; set; }
    public string? ApprovalStatusName { get; set; }
    public DateTime? ValidToDate { get; set; }
    /// <summary>
    /// Each assigned role comes as a nullable id and name pair.
    /// </summary>
    public int? ApprovalOfficerId { get; set; }
    public string? ApprovalOfficerName { get; set; }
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
    public string? RevisionPortfolioRoutingReason { get; set; }
    /// <summary>
    /// These four flags share their names with the ApprovalControlIssue members Unresolved,
    /// DirectWithoutAssignee, FormerEmployeeRelations and CrossResearchGroupRelations;
    /// DirectAssigneesOnly and Excluded have no flag here.
    /// </summary>
    public bool IsUnresolved { get; set; }
    public bool DirectRoutingWithoutAssignee { get; set; }
    public bool HasFormerEmployeeRelation { get; set; }
    public bool HasCrossResearchGroupRelation { get; set; }
}
