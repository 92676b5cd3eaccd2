/*
 * One yearly count series for a single approval type.
 */
namespace BririNia.Application.Features.Reports;

public class ApprovalTypePerYearData
{
    public string? ApprovalType { get; set; }
    public string? ApprovalTypeName { get; set; }
    public int[] Counts { get; set; } = [];
}
