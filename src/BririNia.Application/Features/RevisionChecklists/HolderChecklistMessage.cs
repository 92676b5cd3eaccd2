/*
 * Identifies one holder checklist message, its approval and its author's email.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public sealed record HolderChecklistMessage(int MessageId, int ApprovalId, string AuthorEmail);
