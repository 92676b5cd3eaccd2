/*
 * Reads access requests: a list with an optional status filter, or one request by id, which can be
 * null.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.AccessRequests;

public interface IAccessRequestQuery
{
    Task<AccessRequestListResultDto> ListAsync(
        AccessRequestStatus? status,
        CancellationToken cancellationToken = default);

    Task<AccessRequestDto?> GetAsync(
        Guid id,
        CancellationToken cancellationToken = default);
}
