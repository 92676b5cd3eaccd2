/*
 * The input shape for IEmployeeRepository create and update. It carries no Id, so update takes the
 * target id as a separate argument.
 */
namespace BririNia.Application.Features.Employees;

public class EmployeeCreateUpdateDto
{
    /// <summary>
    /// Strings default to empty rather than null, so a missing name arrives as an empty string.
    /// </summary>
    public string UserName { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public int? GroupId { get; set; }
    public int? HeadOfResearchId { get; set; }
    /// <summary>
    /// This flag is nullable, so a caller can leave it unset instead of sending false.
    /// </summary>
    public bool? FormerEmployee { get; set; }
    public string? Phone { get; set; }
    public string? Mobile { get; set; }
    public string? Email { get; set; }
    public string? Comment { get; set; }
}
