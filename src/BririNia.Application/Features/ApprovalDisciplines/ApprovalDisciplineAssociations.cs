/*
 * Counts of standards, scopes and approvals linked to one approval discipline or standard.
 */
namespace BririNia.Application.Features.ApprovalDisciplines;

public class ApprovalDisciplineAssociations
{
    public int AssociatedStandardsCount { get; set; }
    public int AssociatedScopesCount { get; set; }
    public int AssociatedApprovalsCount { get; set; }
}
