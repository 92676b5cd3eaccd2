/*
 * Chart payload: yearly counts per approval type, optional per-group series, year labels, the year
 * range and an optional snapshot start year.
 */
namespace BririNia.Application.Features.Reports;

public class AllValidApprovalsPerYearResponse
{
    public List<ApprovalTypePerYearData> Data { get; set; } = [];
    public List<ApprovalGroupPerYearData>? GroupData { get; set; }
    public string[] Labels { get; set; } = [];
    public string? StartingYear { get; set; }
    public string? EndingYear { get; set; }
    public int? SnapshotStartYear { get; set; }
}
