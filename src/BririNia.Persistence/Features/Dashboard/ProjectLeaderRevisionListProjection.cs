/*
 * Holds one row of the project leader revision list as flat values. Each role is an optional id
 * paired with a display name, and checklist state is kept as a nullable id and date plus several
 * flags. The approval details sit in a nested row.
 */
using BririNia.Application.Features.Dashboard;
using BririNia.Domain.Utility;

namespace BririNia.Persistence.Features.Dashboard;

internal sealed class ProjectLeaderRevisionListProjection
{
    public int Id { get; set; }

    public string ApprovalTypeCode { get; set; }

    public string HolderName { get; set; }

    public DateTime? ValidToDate { get; set; }

    public RenewalIntent? RenewalIntent { get; set; }

    public bool UnderRevision { get; set; }

    public int? RevisionOfficerId { get; set; }

    public string RevisionOfficerName { get; set; }

    public int? QualityAssurerId { get; set; }

    public string QualityAssurerName { get; set; }

    public int? ControlProjectManagerId { get; set; }

    public string ControlProjectManagerName { get; set; }

    public int? RevisionChecklistId { get; set; }

    public DateTime? ChecklistCompletedAt { get; set; }

    public bool HasIncompleteChecklistTasks { get; set; }

    public bool HasOverdueChecklistTasks { get; set; }

    /// <summary>
    /// Number and Name default to empty strings, while the other strings default to null.
    /// </summary>
    public string Number { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public RevisionApprovalRow Approval { get; set; }

    public bool IsWaitingForReply { get; set; }

    public bool HasAnyChecklist { get; set; }
}
