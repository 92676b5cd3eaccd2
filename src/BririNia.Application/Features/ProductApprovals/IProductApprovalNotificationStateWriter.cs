/*
 * Sets a status id or a renewal sent date on a batch of approval ids; each call returns an
 * integer.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalNotificationStateWriter
{
    Task<int> SetApprovalStatusesAsync(IReadOnlyCollection<int> ids, int statusId, CancellationToken cancellationToken = default);
    Task<int> SetRenewalSentDatesAsync(IReadOnlyCollection<int> ids, DateTime sentAt, CancellationToken cancellationToken = default);
}
