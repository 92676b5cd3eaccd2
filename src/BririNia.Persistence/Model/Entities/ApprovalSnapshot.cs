/*
 * Records an approval's type, issued date and status id as of a given snapshot date. CreatedDate
 * defaults to the current UTC time when the object is constructed.
 */
using BririNia.Domain.Model;
using BririNia.Domain.Utility;

namespace BririNia.Persistence.Model.Entities;

public class ApprovalSnapshot
{
    public int Id { get; set; }
    public Approval Approval { get; set; }
    public int ApprovalId { get; set; }
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public DateTime? IssuedDate { get; set; }
    public int ApprovalStatusId { get; set; }
    public DateTime SnapshotDate { get; set; }

    public DateTime CreatedDate { get; set; } = TimeProvider.System.GetUtcNow().UtcDateTime;
}
