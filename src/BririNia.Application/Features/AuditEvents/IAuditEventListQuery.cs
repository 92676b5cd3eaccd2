/*
 * Lists audit events filtered by table, key, action, author, date range and approval reference, in
 * pages of 50 by default, with fetchAll as an alternative to paging.
 */
namespace BririNia.Application.Features.AuditEvents;

public interface IAuditEventListQuery
{
    Task<AuditEventQueryPage> GetAuditEventsAsync(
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
        CancellationToken cancellationToken = default);
}
