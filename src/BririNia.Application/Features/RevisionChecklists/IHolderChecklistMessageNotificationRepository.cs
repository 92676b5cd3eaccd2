/*
 * Lists holder messages without notification created after a given time, then stages notification
 * emails for one such message at a time.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public interface IHolderChecklistMessageNotificationRepository
{
    Task<IReadOnlyList<HolderChecklistMessage>> GetUnnotifiedHolderMessagesAsync(DateTime createdAfter, CancellationToken cancellationToken);

    Task<IReadOnlyList<RevisionChecklistNotificationEmail>> StageHolderMessageNotificationsAsync(HolderChecklistMessage message, CancellationToken cancellationToken);
}
