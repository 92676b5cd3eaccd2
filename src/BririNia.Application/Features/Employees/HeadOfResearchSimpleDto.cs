/*
 * A minimal head-of-research shape. It holds the separate name parts and a combined Name string.
 */
namespace BririNia.Application.Features.Employees;

public class HeadOfResearchSimpleDto
{
    public int Id { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
