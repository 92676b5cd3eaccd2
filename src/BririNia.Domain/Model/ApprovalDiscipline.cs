/*
 * Names an approval discipline with an optional range of approval numbers given by a minimum and
 * maximum.
 */
namespace BririNia.Domain.Model;

public class ApprovalDiscipline
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? EnName { get; set; }
    public string? Description { get; set; }
    public int? MinApprovalNumber { get; set; }
    public int? MaxApprovalNumber { get; set; }
}
