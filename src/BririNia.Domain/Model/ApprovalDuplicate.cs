/*
 * Records that one Approval duplicates a main one, with creation time, author and a comment.
 * Create fills every field but Id from its arguments, and UpdateComment replaces only the comment,
 * so through these methods the certificate pair and creation data stay fixed.
 */
namespace BririNia.Domain.Model;

public class ApprovalDuplicate
{
    public int Id { get; set; }

    public int MainCertificateId { get; set; }
    public Approval MainCertificate { get; set; }

    public int DuplicateCertificateId { get; set; }
    public Approval DuplicateCertificate { get; set; }

    public DateTime CreatedDate { get; set; }
    public string? CreatedBy { get; set; }
    public string? Comment { get; set; }

    public static ApprovalDuplicate Create(
        int mainCertificateId,
        int duplicateCertificateId,
        string? comment,
        string? createdBy,
        DateTime createdDate) =>
        new()
        {
            MainCertificateId = mainCertificateId,
            DuplicateCertificateId = duplicateCertificateId,
            Comment = comment,
            CreatedBy = createdBy,
            CreatedDate = createdDate
        };

    public void UpdateComment(string? comment)
    {
        Comment = comment;
    }
}
