/*
 * Read view of one checklist message: author, text and visibility, optional file details, optional
 * task, and for replies the quoted author and text.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public class RevisionChecklistTaskMessageDto
{
    public int Id { get; set; }
    public string Author { get; set; } = string.Empty;
    public string AuthorEmail { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public bool IsInternal { get; set; }
    public string? FileName { get; set; }
    public string? Description { get; set; }
    public string? FileType { get; set; }
    /// <summary>
    /// Not nullable, so a message without a file still carries a date value.
    /// </summary>
    public DateTime FileDate { get; set; }
    public int? TaskId { get; set; }
    public string? TaskDescription { get; set; }
    public int? ReplyToMessageId { get; set; }
    public string? ReplyToMessageAuthor { get; set; }
    public string? ReplyToMessageText { get; set; }
}
