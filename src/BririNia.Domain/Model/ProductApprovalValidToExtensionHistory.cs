/*
 * An immutable record of one extension of a product approval's ValidTo date. The constructor is
 * private and every property is init-only, so Create is the only way to build one. Create takes
 * the previous and new dates from the change and takes the first ValidTo date as a separate
 * argument.
 */
namespace BririNia.Domain.Model;

public sealed class ProductApprovalValidToExtensionHistory
{
    private ProductApprovalValidToExtensionHistory()
    {
    }

    public int ProductApprovalId { get; private init; }
    public DateTime OriginalValidToDate { get; private init; }
    public DateTime PreviousValidToDate { get; private init; }
    public DateTime NewValidToDate { get; private init; }
    public DateTime ExtendedAt { get; private init; }
    public int? ExtendedByEmployeeId { get; private init; }

    public static ProductApprovalValidToExtensionHistory Create(
        int productApprovalId,
        ProductApprovalValidToExtensionChange extensionChange,
        DateTime originalValidToDate,
        DateTime extendedAt,
        int? extendedByEmployeeId)
    {
        // Both dates of the change are read with !.Value, so a change with either date null throws
        // InvalidOperationException. Create does not check HasExtension itself.
        return new ProductApprovalValidToExtensionHistory
        {
            ProductApprovalId = productApprovalId,
            OriginalValidToDate = originalValidToDate,
            PreviousValidToDate = extensionChange.PreviousValidToDate!.Value,
            NewValidToDate = extensionChange.NewValidToDate!.Value,
            ExtendedAt = extendedAt,
            ExtendedByEmployeeId = extendedByEmployeeId
        };
    }
}
