/*
 * Converts between the Employee domain model and the employee DTOs in both directions. Read paths
 * build a flat list DTO or a details DTO that nests the group and one level of head of research.
 * Create and update write the same set of fields through one shared routine, so the two paths stay
 * consistent.
 */
using BririNia.Application.Features.Employees;
using BririNia.Application.Features.ProductGroups;
using BririNia.Domain.Model;

namespace BririNia.Persistence.Features.Employees;

public static class EmployeeMapper
{
    /// <summary>
    /// The cast uses "as", so a null argument and an argument of any other type both end in the
    /// ArgumentException.
    /// </summary>
    public static EmployeeListDto ToEmployeeListDto(object employee)
    {
        var typedEmployee = employee as Employee
            ?? throw new ArgumentException("Expected an employee domain model.", nameof(employee));

        return ToEmployeeListDto(typedEmployee);
    }

    public static EmployeeListDto ToEmployeeListDto(Employee employee)
    {
        // A null Email becomes an empty string and a null FormerEmployee becomes false. Role is
        // always left null here.
        return new EmployeeListDto
        {
            Id = employee.Id,
            FirstName = employee.FirstName,
            LastName = employee.LastName,
            UserName = employee.UserName,
            Email = employee.Email ?? string.Empty,
            Role = null,
            FormerEmployee = employee.FormerEmployee ?? false,
            HeadOfResearchId = employee.HeadOfResearchId
        };
    }

    /// <summary>
    /// The public entry always asks for the head of research to be nested. Roles are mapped only
    /// when the caller supplies them.
    /// </summary>
    public static EmployeeDetailsDto ToEmployeeDetailsDto(Employee employee, IEnumerable<EmployeeRole>? employeeRoles = null)
    {
        return ToEmployeeDetailsDto(employee, includeHeadOfResearch: true, employeeRoles);
    }

    public static Employee ToEmployee(EmployeeCreateUpdateDto employeeDto)
    {
        var employee = new Employee();
        // A new Employee gets only the fields copied below, so Id and EmployeeNumber keep their
        // defaults.
        ApplyEmployeeFields(employeeDto, employee);
        return employee;
    }

    public static void UpdateEmployee(EmployeeCreateUpdateDto source, Employee target)
    {
        ApplyEmployeeFields(source, target);
    }


    /// <summary>
    /// Ten fields are copied as they are, nulls included. Only GroupId is set; the Group navigation
    /// is not.
    /// </summary>
    private static void ApplyEmployeeFields(EmployeeCreateUpdateDto source, Employee target)
    {
        target.UserName = source.UserName;
        target.FirstName = source.FirstName;
        target.LastName = source.LastName;
        target.GroupId = source.GroupId;
        target.HeadOfResearchId = source.HeadOfResearchId;
        target.FormerEmployee = source.FormerEmployee;
        target.Phone = source.Phone;
        target.Mobile = source.Mobile;
        target.Email = source.Email;
        target.Comment = source.Comment;
    }

    private static GroupDto ToGroupDto(Group group)
    {
        return new GroupDto
        {
            Id = group.Id,
            Name = group.Name
        };
    }

    private static EmployeeRoleDto ToEmployeeRoleDto(EmployeeRole employeeRole)
    {
        return new EmployeeRoleDto
        {
            EmployeeId = employeeRole.EmployeeId,
            RoleId = employeeRole.RoleId
        };
    }

    /// <summary>
    /// The nested head of research is mapped with includeHeadOfResearch false and no roles. Mapping
    /// A with head B gives B a null HeadOfResearch and an empty role list, which stops recursion at
    /// one level. A null employeeRoles also yields an empty list.
    /// </summary>
    private static EmployeeDetailsDto ToEmployeeDetailsDto(Employee employee, bool includeHeadOfResearch, IEnumerable<EmployeeRole>? employeeRoles = null)
    {
        var group = employee.Group is null ? null : ToGroupDto(employee.Group);
        return new EmployeeDetailsDto
        {
            Id = employee.Id,
            UserName = employee.UserName,
            FirstName = employee.FirstName,
            LastName = employee.LastName,
            GroupId = employee.GroupId,
            Group = group,
            HeadOfResearchId = employee.HeadOfResearchId,
            HeadOfResearch = includeHeadOfResearch && employee.HeadOfResearch is not null
                ? ToEmployeeDetailsDto(employee.HeadOfResearch, includeHeadOfResearch: false)
                : null,
            CompanyId = null,
            Company = null,
            EmployeeNumber = employee.EmployeeNumber,
            EmployeeRoles = employeeRoles?.Select(ToEmployeeRoleDto).ToList() ?? new List<EmployeeRoleDto>(),
            FormerEmployee = employee.FormerEmployee,
            Phone = employee.Phone,
            Mobile = employee.Mobile,
            Email = employee.Email ?? string.Empty,
            Comment = employee.Comment
        };
    }
}
