/*
 * One page of audit events with the total match count and the page count.
 */
namespace BririNia.Application.Features.AuditEvents;

public sealed record AuditEventQueryPage(List<AuditEventDto> Items, int TotalCount, int TotalPages);
