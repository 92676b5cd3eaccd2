/*
 * The employee row from GetEmployeeListWithCountAsync. It adds counts of the records that the
 * employee is linked to as manager, officer or research manager.
 */
namespace BririNia.Application.Features.Employees;

public class EmployeeListWithCountDto
{
    public int Id { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public bool FormerEmployee { get; set; }
    /// <summary>
    /// Each count is an int that defaults to zero, so an employee with no links shows all zeros.
    /// </summary>
    public int ManagerForProjectCount { get; set; }
    public int ManagerForControlProjectCount { get; set; }
    public int ManagerForApprovalCount { get; set; }
    public int ManagerForProductCount { get; set; }
    public int OfficerForFollowUpCount { get; set; }
    public int OfficerForApprovalCount { get; set; }
    public int ResearchManagerForEmployeeCount { get; set; }
}
