namespace BririNia.Application.Features.ProductApprovals.ApprovalControl;

public class ApprovalControlFilter
{
    // The summary figure whose approvals the list shows; null shows them all.
    public ApprovalControlIssue? Issue { get; set; }
}
