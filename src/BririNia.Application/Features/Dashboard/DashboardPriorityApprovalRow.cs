/*
 * One approval on a dashboard priority list, with number and name, optional holder and type code,
 * and an optional valid-to date.
 */
namespace BririNia.Application.Features.Dashboard;

public sealed class DashboardPriorityApprovalRow
{
    public int Id { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? HolderName { get; set; }
    public string? ApprovalTypeCode { get; set; }
    public DateTime? ValidToDate { get; set; }
}
