/*
 * Answers audit event list queries by handing every filter, the paging arguments and the
 * cancellation token, unchanged and in order, to a helper built over the injected database
 * context. This class adds no filtering or paging logic of its own.
 */
using BririNia.Application.Features.AuditEvents;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.AuditEvents;

public sealed class AuditEventListQuery(CertContext dbContext) : IAuditEventListQuery
{
    /// <summary>
    /// Built once per instance from the constructor's context, so every call on this object shares
    /// that context.
    /// </summary>
    private readonly AuditEventQuerySupport _querySupport = new(dbContext);

    public Task<AuditEventQueryPage> GetAuditEventsAsync(
        string? tableName = null,
        string? primaryKey = null,
        string? action = null,
        string? changedBy = null,
        DateTime? fromDate = null,
        DateTime? toDate = null,
        string? approvalRef = null,
        int page = 1,
        int pageSize = 50,
        bool fetchAll = false,
        CancellationToken cancellationToken = default)
    {
        return _querySupport.QueryAuditEventsAsync(
            tableName,
            primaryKey,
            action,
            changedBy,
            fromDate,
            toDate,
            approvalRef,
            page,
            pageSize,
            fetchAll,
            cancellationToken);
    }
}
