/*
 * A coverage link as read back: both sides by id with their number and name, plus who created it
 * and when, a comment and an active flag.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ApprovalCoverageDto
{
    public int Id { get; set; }
    public int CoveringApprovalId { get; set; }
    public string? CoveringApprovalNumber { get; set; }
    public string? CoveringApprovalName { get; set; }
    public int CoveredCertificateId { get; set; }
    public string? CoveredCertificateNumber { get; set; }
    public string? CoveredCertificateName { get; set; }
    public DateTime CreatedDate { get; set; }
    /// <summary>
    /// Nullable, matching the nullable createdBy argument of the repository's CreateAsync.
    /// </summary>
    public string? CreatedBy { get; set; }
    public string? Comment { get; set; }
    public bool IsActive { get; set; }
}
