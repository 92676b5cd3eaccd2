/*
 * Input for creating or updating an approval fee; the approval type is not nullable, while price
 * code, fee, interval and description may be null.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ControlFees;

public class ApprovalFeeCreateUpdateDto
{
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public string? PriceCode { get; set; }
    public decimal? Fee { get; set; }
    public int? Interval { get; set; }
    public string? Description { get; set; }
}
