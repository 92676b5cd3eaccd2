/*
 * Links an employee, by id only, to one role.
 */
namespace BririNia.Domain.Model;

public class EmployeeRole
{
    public int Id { get; set; }

    public int EmployeeId { get; set; }

    public int RoleId { get; set; }
    public Role? Role { get; set; }
}
