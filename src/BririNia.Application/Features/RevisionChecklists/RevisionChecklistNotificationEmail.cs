/*
 * Content for one notification email: recipient, approval label and name, actor, note snippet and
 * author email.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public sealed record RevisionChecklistNotificationEmail(
    string RecipientName,
    string? RecipientEmail,
    string ApprovalLabel,
    string ApprovalName,
    string? ActorDisplayName,
    string NoteSnippet,
    string AuthorEmail);
