/*
 * A past control fee of a project with the date it was valid to.
 */
namespace BririNia.Application.Features.ControlFees;

public class HistoricalControlFeeDto
{
    public int Id { get; set; }
    public int ProjectId { get; set; }
    public int ControlFee { get; set; }
    public DateTime ValidToDate { get; set; }
}
