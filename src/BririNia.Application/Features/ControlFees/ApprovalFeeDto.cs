/*
 * An approval fee as read: the type id always present, the type object optional, and price code,
 * amount, interval and description nullable.
 */
using BririNia.Application.Features.Lookup;
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ControlFees;

public class ApprovalFeeDto
{
    public int Id { get; set; }
    public ApprovalTypeDto? ApprovalType { get; set; }
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public string? PriceCode { get; set; }
    public decimal? Fee { get; set; }
    public int? Interval { get; set; }
    public string? Description { get; set; }
}
