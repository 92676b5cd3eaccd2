/*
 * Links a covering approval to a covered certificate, both Approval rows, with creation time and
 * author, a comment and an active flag. Create builds an unsaved instance with every field but Id
 * taken from its arguments, and UpdateDetails later changes only the comment and the active flag,
 * leaving the ids and creation data as they were.
 */
namespace BririNia.Domain.Model;

public class ApprovalCoverage
{
    public int Id { get; set; }

    public int CoveringApprovalId { get; set; }
    public Approval CoveringApproval { get; set; }

    public int CoveredCertificateId { get; set; }
    public Approval CoveredCertificate { get; set; }

    public DateTime CreatedDate { get; set; }
    public string? CreatedBy { get; set; }
    public string? Comment { get; set; }
    public bool IsActive { get; set; }

    public static ApprovalCoverage Create(
        int coveringApprovalId,
        int coveredCertificateId,
        string? comment,
        bool isActive,
        string? createdBy,
        DateTime createdDate) =>
        new()
        {
            CoveringApprovalId = coveringApprovalId,
            CoveredCertificateId = coveredCertificateId,
            Comment = comment,
            IsActive = isActive,
            CreatedBy = createdBy,
            CreatedDate = createdDate
        };

    public void UpdateDetails(string? comment, bool isActive)
    {
        Comment = comment;
        IsActive = isActive;
    }
}
