/*
 * Input linking a covering approval to a covered certificate, with an optional comment and an
 * active flag.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ApprovalCoverageCreateDto
{
    public int CoveringApprovalId { get; set; }
    public int CoveredCertificateId { get; set; }
    public string? Comment { get; set; }
    public bool IsActive { get; set; }
}
