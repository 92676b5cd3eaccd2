/*
 * Id and optional name of a group.
 */
namespace BririNia.Application.Features.ProductGroups;

public class GroupDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
