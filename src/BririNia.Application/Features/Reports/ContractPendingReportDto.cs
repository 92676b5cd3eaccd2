/*
 * Contract-pending report row: product number and name, holder, validity end, contract sent date,
 * comment, revision project leader and product status.
 */
namespace BririNia.Application.Features.Reports;

public class ContractPendingReportDto
{
    public int Id { get; set; }
    public string? ProductNumber { get; set; }
    public string? ProductName { get; set; }
    public string? HolderName { get; set; }
    public DateTime? ValidToDate { get; set; }
    public DateTime? ContractSentDate { get; set; }
    public string? Comment { get; set; }
    public string? ProjectLeaderForRevision { get; set; }
    public string? ProductStatus { get; set; }
}
