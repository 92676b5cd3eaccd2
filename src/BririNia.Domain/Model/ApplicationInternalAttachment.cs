/*
 * A file on an application's internal workflow, optionally tied to a follow-up, with storage path,
 * name, content type, size, source description, uploader and upload time.
 */
namespace BririNia.Domain.Model;

public class ApplicationInternalAttachment
{
    public Guid Id { get; set; }

    public Guid ApplicationSubmissionId { get; set; }
    public ApplicationInternalWorkflow Workflow { get; set; }

    public Guid? FollowUpId { get; set; }
    public ApplicationInternalFollowUp? FollowUp { get; set; }

    public string StoragePath { get; set; }
    public string FileName { get; set; }
    public string ContentType { get; set; }
    /// <summary>
    /// Size is a long, in bytes.
    /// </summary>
    public long SizeBytes { get; set; }
    public string? SourceDescription { get; set; }

    public int UploadedByEmployeeId { get; set; }
    public Employee UploadedByEmployee { get; set; }
    public DateTime UploadedAt { get; set; }
}
