/*
 * Summary of control fees: the average as double, the median as decimal, and counts of projects
 * and project managers.
 */
namespace BririNia.Application.Features.ControlFees;

public class ControlFeeAggregateDto
{
    public double ControlFeeAverage { get; set; }
    public decimal ControlFeeMedian { get; set; }
    public int Projects { get; set; }
    public int ProjectManagers { get; set; }
}
