/*
 * The full employee view. IEmployeeDetailsQuery returns it, and so do IEmployeeRepository create
 * and update. It pairs foreign-key ids with optional nested objects for the group, company and
 * head of research.
 */
using BririNia.Application.Features.Companies;
using BririNia.Application.Features.ProductGroups;

namespace BririNia.Application.Features.Employees;

public class EmployeeDetailsDto
{
    public int Id { get; set; }
    public string UserName { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public int? GroupId { get; set; }
    public GroupDto? Group { get; set; }
    public int? HeadOfResearchId { get; set; }
    /// <summary>
    /// This property is self-referencing: a head of research is another EmployeeDetailsDto, so
    /// populated chains nest. HeadOfResearchId can hold a value while this property stays null.
    /// </summary>
    public EmployeeDetailsDto? HeadOfResearch { get; set; }
    public int? CompanyId { get; set; }
    public CompanyDto? Company { get; set; }
    public int EmployeeNumber { get; set; }
    public List<EmployeeRoleDto> EmployeeRoles { get; set; } = [];
    public bool? FormerEmployee { get; set; }
    public string? Phone { get; set; }
    public string? Mobile { get; set; }
    /// <summary>
    /// Email is non-nullable and defaults to empty here, while the create/update input makes it
    /// optional.
    /// </summary>
    public string Email { get; set; } = string.Empty;
    public string? Comment { get; set; }
}

/// <summary>
/// A link row pairing one employee id with one role id.
/// </summary>
public class EmployeeRoleDto
{
    public int EmployeeId { get; set; }
    public int RoleId { get; set; }
}
