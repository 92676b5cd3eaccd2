/*
 * Counts for the approval control summary: TotalValid plus one count for each ApprovalControlIssue
 * member, with the same names.
 */
namespace BririNia.Application.Features.ProductApprovals.ApprovalControl;

public class ApprovalControlSummaryDto
{
    public int TotalValid { get; set; }
    public int Unresolved { get; set; }
    public int DirectAssigneesOnly { get; set; }
    public int Excluded { get; set; }
    public int DirectWithoutAssignee { get; set; }
    public int FormerEmployeeRelations { get; set; }
    public int CrossResearchGroupRelations { get; set; }
}
