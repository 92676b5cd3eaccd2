/*
 * The same shape as NobbDto: an id and an optional number.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class NrfDto
{
    public int Id { get; set; }
    public string? Number { get; set; }
}
