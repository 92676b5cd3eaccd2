/*
 * Input marking one certificate as a duplicate of a main certificate, with an optional comment.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ApprovalDuplicateCreateDto
{
    public int MainCertificateId { get; set; }
    public int DuplicateCertificateId { get; set; }
    public string? Comment { get; set; }
}
