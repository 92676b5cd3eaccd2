/*
 * One fee entry for an approval type, with optional price code, amount, interval and description.
 */
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class ApprovalFee
{
    public int Id { get; set; }

    public ApprovalTypeId ApprovalTypeId { get; set; }
    public ApprovalType ApprovalType { get; set; }

    public string? PriceCode { get; set; }
    public decimal? Fee { get; set; }
    public int? Interval { get; set; }
    public string? Description { get; set; }
}
