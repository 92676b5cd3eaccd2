/*
 * Selects person approvals against a notification date, either by valid-to date or by missing
 * invoice info. An optional discipline id narrows the choice.
 */
namespace BririNia.Application.Features.PersonApprovals;

public interface IPersonApprovalNotificationQuery
{
    Task<List<PersonApprovalDto>> GetPersonApprovalsByValidToDateAsync(
        DateTime notificationDate,
        int? disciplineId,
        CancellationToken cancellationToken = default);

    Task<List<PersonApprovalDto>> GetPersonApprovalsWithMissingInvoiceAsync(
        DateTime notificationDate,
        int? disciplineId,
        CancellationToken cancellationToken = default);
}
