/*
 * One row per product group and product approval pair, carrying the approval's type, number, code,
 * name, status and validity end date.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ProductGroups;

public class ProductGroupApprovalUsageDto
{
    public int ProductGroupId { get; set; }
    public string? ProductGroupName { get; set; }
    public int ProductApprovalId { get; set; }
    /// <summary>
    /// The type appears both as the enum and, below, as a text code.
    /// </summary>
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public string? ApprovalTypeCode { get; set; }
    public string? ApprovalNumber { get; set; }
    public string? ApprovalCode { get; set; }
    public string? ApprovalName { get; set; }
    public int ApprovalStatusId { get; set; }
    public string? ApprovalStatusName { get; set; }
    public DateTime? ValidToDate { get; set; }
}
