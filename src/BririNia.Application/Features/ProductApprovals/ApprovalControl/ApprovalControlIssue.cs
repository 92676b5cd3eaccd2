namespace BririNia.Application.Features.ProductApprovals.ApprovalControl;

// The figures of ApprovalControlSummaryDto that pick out approvals needing attention.
public enum ApprovalControlIssue
{
    Unresolved,
    DirectAssigneesOnly,
    Excluded,
    DirectWithoutAssignee,
    FormerEmployeeRelations,
    CrossResearchGroupRelations
}
