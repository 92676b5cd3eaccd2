/*
 * Control project with a number defaulting to empty, an optional name, an optional manager id and
 * name, an optional integer fee and a comment.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ControlProjectDto
{
    public int Id { get; set; }
    public string Number { get; set; } = string.Empty;
    public string? Name { get; set; }
    public int? ProjectManagerId { get; set; }
    public string? ProjectManagerName { get; set; }
    public int? ControlFee { get; set; }
    public string? Comment { get; set; }
}
