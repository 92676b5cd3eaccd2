/*
 * Editable project fields; Number starts empty rather than null and the rest are optional.
 */
namespace BririNia.Application.Features.Projects;

public class ProjectUpdateDto
{
    public string Number { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? Comment { get; set; }
    public int? ProjectManagerId { get; set; }
    public int? ControlFee { get; set; }
}
