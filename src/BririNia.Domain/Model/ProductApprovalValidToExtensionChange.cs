namespace BririNia.Domain.Model;

// A product approval's ValidTo date before and after an update; moving it later is an extension.
public sealed record ProductApprovalValidToExtensionChange(DateTime? PreviousValidToDate, DateTime? NewValidToDate)
{
    public bool HasExtension =>
        PreviousValidToDate.HasValue && NewValidToDate.HasValue && NewValidToDate.Value > PreviousValidToDate.Value;
}
