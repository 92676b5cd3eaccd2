/*
 * Finds checklist task messages that are not internal, were written by an author whose email
 * matches no employee, and have no message notification yet, then stages notification emails for
 * one such message. The query returns records that carry the message id, the approval id and the
 * author email, which is the input the staging method takes.
 */
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.RevisionChecklists;

public sealed class HolderChecklistMessageNotificationRepository(CertContext context)
    : IHolderChecklistMessageNotificationRepository
{
    /// <summary>
    /// Results are read without tracking and ordered oldest first. A message drops out of later
    /// calls once any message notification with its id exists.
    /// </summary>
    public async Task<IReadOnlyList<HolderChecklistMessage>> GetUnnotifiedHolderMessagesAsync(
        DateTime createdAfter,
        CancellationToken cancellationToken)
        => await context.RevisionChecklistTaskMessages
            .AsNoTracking()
            .Where(message => !message.IsInternal
                              && message.CreatedAt >= createdAfter
                              && !context.Employees.Any(employee => employee.Email == message.AuthorEmail)
                              && !context.UserNotifications
                                  .OfType<RevisionChecklistMessageNotification>()
                                  .Any(notification => notification.RevisionChecklistTaskMessageId == message.Id))
            .OrderBy(message => message.CreatedAt)
            .Select(message => new HolderChecklistMessage(
                message.Id,
                message.Section.RevisionChecklist.ApprovalId,
                message.AuthorEmail))
            .ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<RevisionChecklistNotificationEmail>> StageHolderMessageNotificationsAsync(
        HolderChecklistMessage message,
        CancellationToken cancellationToken)
    {
        // This reloads the entity through the context, so the helper receives the tracked message
        // and not only the projected record.
        var source = await context.RevisionChecklistTaskMessages
            .FirstOrDefaultAsync(candidate => candidate.Id == message.MessageId, cancellationToken);
        if (source is null)
        {
            // If no message has that id, nothing is staged.
            return [];
        }

        return await RevisionChecklistNotificationRecipients.StageNotificationsAsync(
            context,
            message.ApprovalId,
            source,
            message.AuthorEmail,
            cancellationToken: cancellationToken);
    }
}
