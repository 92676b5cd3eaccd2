/*
 * Records a claimed approval number with its origin, claim time and an optional approval id.
 */
namespace BririNia.Persistence.Model.Entities;

public class PersonApprovalNumberClaim
{
    public const int MaxNumberLength = 25;
    public string Number { get; set; } = default!;
    public int? PersonApprovalId { get; set; }
    public string? Origin { get; set; }
    public DateTime ClaimedAt { get; set; }
}
