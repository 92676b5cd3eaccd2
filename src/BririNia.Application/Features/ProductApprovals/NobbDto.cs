/*
 * A record id paired with a number that may be absent.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class NobbDto
{
    public int Id { get; set; }
    public string? Number { get; set; }
}
