/*
 * Gives the audit history of one person approval, optionally narrowed by certified person, paged
 * like the general audit list.
 */
namespace BririNia.Application.Features.AuditEvents;

public interface IPersonApprovalAuditHistoryQuery
{
    Task<AuditEventQueryPage> GetPersonApprovalHistoryAsync(
        int personApprovalId,
        int? certifiedPersonId = null,
        int page = 1,
        int pageSize = 50,
        bool fetchAll = false,
        CancellationToken cancellationToken = default);
}
