/*
 * A role with a Name, plus an optional RoleName, an EmployeeId and a nullable Active flag.
 */
namespace BririNia.Domain.Model;

public class Role
{
    public int Id { get; set; }
    public string Name { get; set; }

    public string? RoleName { get; set; }
    public int? EmployeeId { get; set; }
    public bool? Active { get; set; }
}
