/*
 * A project identified by its Number string, with an optional name, comment, control fee and
 * project manager employee.
 */
namespace BririNia.Domain.Model;

public class Project
{
    public int Id { get; set; }

    public string Number { get; set; }
    public string? Name { get; set; }
    public string? Comment { get; set; }

    public int? ProjectManagerId { get; set; }
    public Employee? ProjectManager { get; set; }

    public int? ControlFee { get; set; }
}
