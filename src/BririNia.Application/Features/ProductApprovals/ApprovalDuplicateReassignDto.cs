/*
 * Names the current and the new main certificate for a reassignment, with an optional comment.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ApprovalDuplicateReassignDto
{
    public int CurrentMainCertificateId { get; set; }
    public int NewMainCertificateId { get; set; }
    public string? Comment { get; set; }
}
