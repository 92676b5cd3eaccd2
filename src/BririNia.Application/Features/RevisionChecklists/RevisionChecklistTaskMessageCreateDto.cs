/*
 * New message input: text, internal flag and an optional replied-to message id.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public class RevisionChecklistTaskMessageCreateDto
{
    public string Text { get; set; } = string.Empty;
    public bool IsInternal { get; set; }
    public int? ReplyToMessageId { get; set; }
}
