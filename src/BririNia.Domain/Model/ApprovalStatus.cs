/*
 * Lookup row of status names; Approval.ApprovalStatusId refers to its Id.
 */
namespace BririNia.Domain.Model;

public class ApprovalStatus
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
