/*
 * Describes one file attached to a submission by id: storage path, file name, content type and
 * size in bytes.
 */
namespace BririNia.Domain.Model;

public class ApplicationSubmissionAttachment
{
    public Guid Id { get; set; }

    public Guid ApplicationSubmissionId { get; set; }

    public string StoragePath { get; set; }
    public string FileName { get; set; }
    public string ContentType { get; set; }
    public long SizeBytes { get; set; }
}
