/*
 * A Person subtype for staff, adding user name, employee number, group, an optional head of
 * research who is also an Employee, and a former-employee flag.
 */
namespace BririNia.Domain.Model;

public class Employee : Person
{
    public string UserName { get; set; }
    public int EmployeeNumber { get; set; }

    public int? GroupId { get; set; }
    public Group? Group { get; set; }

    public int? HeadOfResearchId { get; set; }
    public Employee? HeadOfResearch { get; set; }

    public bool? FormerEmployee { get; set; }

    public string? Personnummer { get; set; }
}
