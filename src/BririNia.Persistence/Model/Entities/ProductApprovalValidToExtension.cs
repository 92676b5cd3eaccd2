using BririNia.Domain.Model;

namespace BririNia.Persistence.Model.Entities;

/// <summary>
/// A row written every time someone extends the ValidTo date of a protocol.
/// Each extension is stored individually, so there is a history of how often
/// and by whom a request was deadline-extended.
/// </summary>
public class ProductApprovalValidToExtension
{
    public int Id { get; set; }

    public int ProductApprovalId { get; set; }
    public ProductApproval ProductApproval { get; set; }

    /// <summary>
    /// The ValidToDate before the very first extension.
    /// </summary>
    public DateTime OriginalValidToDate { get; set; }

    /// <summary>ValidToDate before this particular extension.</summary>
    public DateTime PreviousValidToDate { get; set; }

    /// <summary>ValidToDate after this particular extension.</summary>
    public DateTime NewValidToDate { get; set; }

    /// <summary>
    /// Nullable, so an extension can be stored without an employee.
    /// </summary>
    public int? ExtendedByEmployeeId { get; set; }
    public Employee? ExtendedByEmployee { get; set; }

    /// <summary>
    /// Set to the current UTC time when the object is constructed, not when it is saved. Assign it
    /// explicitly to record another time.
    /// </summary>
    public DateTime ExtendedAt { get; set; } = TimeProvider.System.GetUtcNow().UtcDateTime;
}
