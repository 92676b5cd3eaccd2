/*
 * A compact row from GetResearchersForHeadOfResearchAsync. It has a single Name field and the
 * group as text.
 */
namespace BririNia.Application.Features.Employees;

public class EmployeeListWithGroupDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool FormerEmployee { get; set; }
    public string Group { get; set; } = string.Empty;
}
