/*
 * One product of a producer, with the id and optional name of its approval.
 */
namespace BririNia.Application.Features.Companies;

public class ProductForProducerDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int ApprovalId { get; set; }
    public string? ApprovalName { get; set; }
}
