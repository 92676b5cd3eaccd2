/*
 * Creates product approvals for tests, all of which reuse the same type, status and frequency
 * objects held by one seed.
 */
using BririNia.Domain.Model;
using BririNia.Domain.Utility;

namespace BririNia.UnitTest.TestSupport;

// The lookups a product approval needs, shared by the approvals of one test database.
public sealed class ApprovalSeed
{
    public ApprovalType Type { get; } = new() { Id = ApprovalTypeId.TechnicalApproval, Code = "TG" };
    public ApprovalStatus Status { get; } = new() { Name = "Gyldig" };
    /// <summary>
    /// One frequency object serves as both the inspection frequency and the control frequency of
    /// every approval.
    /// </summary>
    public FollowUpFrequency Frequency { get; } = new() { Name = "Årlig", Frequency = 1, Interval = 12 };

    /// <summary>
    /// Only the number is required and the name is derived from it, so number 12 gives Produkt 12.
    /// Links left null stay unset.
    /// </summary>
    public ProductApproval ProductApproval(
        string number,
        Company? holder = null,
        Person? holderContact = null,
        Project? controlProject = null,
        Person? approvalOfficer = null,
        DateTime? validTo = null) => new()
    {
        Number = number,
        Name = $"Produkt {number}",
        ApprovalType = Type,
        ApprovalStatus = Status,
        InspectionFrequency = Frequency,
        ControlFrequency = Frequency,
        Holder = holder,
        HolderContact = holderContact,
        ControlProject = controlProject,
        ApprovalOfficer = approvalOfficer,
        ValidToDate = validTo
    };
}
