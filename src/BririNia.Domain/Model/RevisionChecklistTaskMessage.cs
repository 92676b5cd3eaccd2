/*
 * A message on a checklist section. It can be tied to one task and can reply to another message.
 * It records the author's email, an internal flag, the creation time and an optional attachment
 * given by file name, type, storage key or inline bytes.
 */
namespace BririNia.Domain.Model;

public class RevisionChecklistTaskMessage
{
    public int Id { get; set; }

    public int RevisionChecklistSectionId { get; set; }
    public RevisionChecklistSection? Section { get; set; }

    public int? RevisionChecklistTaskId { get; set; }
    public RevisionChecklistTask? Task { get; set; }

    public int? ReplyToMessageId { get; set; }
    public RevisionChecklistTaskMessage? ReplyToMessage { get; set; }

    public string AuthorEmail { get; set; }

    public string ExternalComment { get; set; }

    public bool IsInternal { get; set; }

    public DateTime CreatedAt { get; set; }

    public string? FileName { get; set; }
    public string? FileType { get; set; }
    public string? StorageKey { get; set; }
    public byte[]? FileData { get; set; }
}
