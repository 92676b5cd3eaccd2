/*
 * Id and optional name of a CPR group.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class CprGroupDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
