/*
 * A duplicate link as read back: main and duplicate certificate by id, number and name, with
 * creation time, creator and comment. Unlike a coverage link, it has no active flag.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ApprovalDuplicateDto
{
    public int Id { get; set; }
    public int MainCertificateId { get; set; }
    public string? MainCertificateNumber { get; set; }
    public string? MainCertificateName { get; set; }
    public int DuplicateCertificateId { get; set; }
    public string? DuplicateCertificateNumber { get; set; }
    public string? DuplicateCertificateName { get; set; }
    public DateTime CreatedDate { get; set; }
    public string? CreatedBy { get; set; }
    public string? Comment { get; set; }
}
