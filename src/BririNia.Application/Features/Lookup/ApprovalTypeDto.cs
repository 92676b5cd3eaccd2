/*
 * An approval type lookup row with a name, two descriptions and a code, all optional.
 */
namespace BririNia.Application.Features.Lookup;

public class ApprovalTypeDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? DescriptionEnglish { get; set; }
    public string? Code { get; set; }
}
