/*
 * One yearly count series for a group and approval type; Counts starts as an empty array.
 */
namespace BririNia.Application.Features.Reports;

public class ApprovalGroupPerYearData
{
    public string? GroupCategory { get; set; }
    public int? GroupId { get; set; }
    public string? GroupName { get; set; }
    public string? ApprovalType { get; set; }
    public string? ApprovalTypeName { get; set; }
    public int[] Counts { get; set; } = [];
}
