/*
 * Short product summary inside a company, with its type id as a string and its approval id.
 */
namespace BririNia.Application.Features.Companies;

public class SimpleProductDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? ProductNumber { get; set; }
    public string? ApprovalTypeId { get; set; }
    public int ApprovalId { get; set; }
}
