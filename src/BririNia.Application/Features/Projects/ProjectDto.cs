/*
 * Project detail view: number, name, comment, manager id and expanded manager, current control fee
 * with its history, and initial and control approval counts.
 */
using BririNia.Application.Features.ControlFees;
using BririNia.Application.Features.Employees;

namespace BririNia.Application.Features.Projects;

public class ProjectDto
{
    public int Id { get; set; }
    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    public string Number { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? Comment { get; set; }
    public int? ProjectManagerId { get; set; }
    public EmployeeDto? ProjectManager { get; set; }
    public int? ControlFee { get; set; }
    public List<HistoricalControlFeeDto>? HistoricalControlFees { get; set; }
    public int? InitialProjectApprovals { get; set; }
    public int? ControlProjectApprovals { get; set; }
}
