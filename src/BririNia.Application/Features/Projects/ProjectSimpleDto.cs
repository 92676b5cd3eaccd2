/*
 * Minimal project reference: id, name and a control-project flag.
 */
namespace BririNia.Application.Features.Projects;

public class ProjectSimpleDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool ControlProject { get; set; }
}
