/*
 * The row shape for both GetHeadOfResearchListAsync and GetProjectLeaderListAsync in
 * IEmployeeListQuery. It adds the group and company names as text.
 */
namespace BririNia.Application.Features.Employees;

public class HeadOfResearchListDto
{
    public int Id { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string GroupName { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    /// <summary>
    /// This is nullable, unlike the plain bool in EmployeeListDto.
    /// </summary>
    public bool? FormerEmployee { get; set; }
    public string CompanyName { get; set; } = string.Empty;
}
