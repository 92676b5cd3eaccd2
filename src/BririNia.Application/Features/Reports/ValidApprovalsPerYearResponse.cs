/*
 * Counts keyed by text, with the starting and ending years as text.
 */
namespace BririNia.Application.Features.Reports;

public class ValidApprovalsPerYearResponse
{
    public Dictionary<string, int> Data { get; set; } = [];
    public string? StartingYear { get; set; }
    public string? EndingYear { get; set; }
}
