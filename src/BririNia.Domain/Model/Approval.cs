/*
 * Base type for an issued approval, with a string Discriminator naming its subtype; PersonApproval
 * and ProductApproval extend it. It holds numbering, names in two languages, type, status with its
 * change date and author, issuing and holding companies, the employees involved, lifecycle dates
 * and fee data. NumberNormalized reduces the number to its ASCII digits, and SetApprovalStatus
 * keeps StatusDate at the last real change.
 */
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class Approval
{
    public int Id { get; set; }

    public string Discriminator { get; set; }

    public string Number { get; set; }
    /// <summary>
    /// Replaces a null Number with an empty string for callers that need non-null text.
    /// </summary>
    public string NumberOrDefault => Number ?? string.Empty;

    /// <summary>
    /// Keeps only the ASCII digits 0 to 9, so "AB-12 3" gives "123"; a null number or one with no
    /// digits gives null rather than an empty string.
    /// </summary>
    public string? NumberNormalized
    {
        get
        {
            var digits = new string((Number ?? string.Empty).Where(char.IsAsciiDigit).ToArray());
            return digits.Length == 0 ? null : digits;
        }
    }

    public bool Accredited { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public string? EnName { get; set; }
    public string? EnDescription { get; set; }

    public ApprovalTypeId ApprovalTypeId { get; set; }
    public ApprovalType ApprovalType { get; set; }

    public int ApprovalStatusId { get; set; }
    public ApprovalStatus ApprovalStatus { get; set; }
    public DateTime? StatusDate { get; set; }
    public string? StatusChangedBy { get; set; }
    public string? StatusComment { get; set; }

    public int? IssuerId { get; set; }
    public Company? Issuer { get; set; }

    public int? HolderId { get; set; }
    public Company? Holder { get; set; }

    public int? InitialProjectId { get; set; }
    public Project? InitialProject { get; set; }

    public int? ApprovalOfficerId { get; set; }
    public Person? ApprovalOfficer { get; set; }

    public int? HeadOfResearchId { get; set; }
    public Employee? HeadOfResearch { get; set; }
    public string? HeadOfResearchComment { get; set; }

    public int? RevisionOfficerId { get; set; }
    public Employee? RevisionOfficer { get; set; }

    public int? QualityAssurerId { get; set; }
    public Employee? QualityAssurer { get; set; }

    public DateTime? ApplicationDate { get; set; }
    public DateTime? IssuedDate { get; set; }
    public DateTime? RevisedDate { get; set; }
    public DateTime? CorrectedDate { get; set; }
    public DateTime? ValidToDate { get; set; }
    public DateTime? RevocedDate { get; set; }
    public DateTime? RenewalSentDate { get; set; }
    public DateTime? RenewalRecvDate { get; set; }

    public decimal? ApprovalFee { get; set; }
    public int? ApprovalFeeId { get; set; }
    public ApprovalFee? ApprovalFeeClass { get; set; }

    public string? Comment { get; set; }

    /// <summary>
    /// StatusDate moves to the current UTC time only when the id actually changes, so setting the
    /// same status again keeps the old date. StatusChangedBy is overwritten on every call, with
    /// null when changedBy is omitted.
    /// </summary>
    public void SetApprovalStatus(int approvalStatusId, string? changedBy = null)
    {
        if (ApprovalStatusId != approvalStatusId)
        {
            StatusDate = DateTime.UtcNow;
        }

        ApprovalStatusId = approvalStatusId;
        StatusChangedBy = changedBy;
    }
}
