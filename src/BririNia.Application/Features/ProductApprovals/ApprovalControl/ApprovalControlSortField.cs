/*
 * Columns the approval control list can be sorted by; Code is the zero default.
 */
namespace BririNia.Application.Features.ProductApprovals.ApprovalControl;

public enum ApprovalControlSortField
{
    Code,
    Name,
    Holder,
    HeadOfResearch,
    RevisionOfficer,
    QualityAssurer,
    ControlProjectManager,
    ValidToDate,
    RoutingMode
}
