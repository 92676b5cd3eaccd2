using BririNia.Domain.Utility;

namespace BririNia.Persistence.Model.Entities;

public class ApprovalSnapshotCount
{
    public int Id { get; set; }
    public ApprovalSnapshotCategory Category { get; set; }
    /// <summary>
    /// Snapshot taken, this indicates which ApprovalType it is.
    /// </summary>
    public ApprovalTypeId ApprovalTypeId { get; set; }
    /// <summary>
    /// Snapshot horizontal, eg product group or standard
    /// </summary>
    public int? GroupId { get; set; }
    /// <summary>
    /// Name of the product group
    /// </summary>
    public string? GroupName { get; set; }
    public int Count { get; set; }
    public DateTime SnapshotDate { get; set; }

    public DateTime CreatedDate { get; set; } = TimeProvider.System.GetUtcNow().UtcDateTime;
}
