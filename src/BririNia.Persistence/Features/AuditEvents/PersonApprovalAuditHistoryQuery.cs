/*
 * Serves the audit history of one person approval by passing the approval id, the optional
 * certified person id and the paging arguments straight to a helper built over the injected
 * database context.
 */
using BririNia.Application.Features.AuditEvents;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.AuditEvents;

public sealed class PersonApprovalAuditHistoryQuery(CertContext dbContext) : IPersonApprovalAuditHistoryQuery
{
    private readonly AuditEventQuerySupport _querySupport = new(dbContext);

    public Task<AuditEventQueryPage> GetPersonApprovalHistoryAsync(
        int personApprovalId,
        int? certifiedPersonId = null,
        int page = 1,
        int pageSize = 50,
        bool fetchAll = false,
        CancellationToken cancellationToken = default)
    {
        // Omitted arguments reach the helper as their defaults: page 1, 50 per page, fetchAll off.
        return _querySupport.QueryPersonApprovalHistoryAsync(
            personApprovalId,
            certifiedPersonId,
            page,
            pageSize,
            fetchAll,
            cancellationToken);
    }
}
