/*
 * The row shape of employee lists from IEmployeeListQuery, including revision officer candidates.
 */
namespace BririNia.Application.Features.Employees;

public class EmployeeListDto
{
    public int Id { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? Role { get; set; }
    /// <summary>
    /// This is a plain bool here, while the details and input shapes use bool?.
    /// </summary>
    public bool FormerEmployee { get; set; }
    public int? HeadOfResearchId { get; set; }
}
