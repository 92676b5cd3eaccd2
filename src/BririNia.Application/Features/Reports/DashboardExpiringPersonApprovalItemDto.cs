/*
 * Dashboard row for an expiring person approval; text fields start as empty strings and only
 * ValidToDate is nullable.
 */
namespace BririNia.Application.Features.Reports;

public sealed class DashboardExpiringPersonApprovalItemDto
{
    public int ApprovalId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Discipline { get; set; } = string.Empty;
    public DateTime? ValidToDate { get; set; }
}
