/*
 * Row shapes for IEmployeeRelationshipQuery, one per method: product approvals where the employee
 * is officer, products the employee manages, and follow-ups the employee is officer for.
 */
namespace BririNia.Application.Features.Employees;

public class ProductApprovalForOfficerDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Status { get; set; }
    public string? TypeAcronym { get; set; }
}

public class ProductForManagerDto
{
    public int Id { get; set; }
    /// <summary>
    /// A product row carries its parent approval's id and name beside its own nullable name.
    /// </summary>
    public int ApprovalId { get; set; }
    public string ApprovalName { get; set; } = string.Empty;
    public string? Name { get; set; }
}

public class FollowUpForOfficerDto
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    public string? ProductName { get; set; }
    public int ApprovalId { get; set; }
    public string ApprovalName { get; set; } = string.Empty;
    public string? TypeName { get; set; }
    public string? ResultName { get; set; }
    public string? ManufacturerName { get; set; }
    public DateTime? PlannedDate { get; set; }
    public DateTime? DoneDate { get; set; }
    public DateTime? ReportDate { get; set; }
    /// <summary>
    /// Done is a separate flag from DoneDate and the other dates; nothing in this shape ties them
    /// together.
    /// </summary>
    public bool Done { get; set; }
}
