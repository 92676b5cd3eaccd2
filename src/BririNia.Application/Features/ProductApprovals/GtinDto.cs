/*
 * A GTIN record: its id and the number as optional text.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class GtinDto
{
    public int Id { get; set; }
    public string? Number { get; set; }
}
