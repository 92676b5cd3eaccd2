/*
 * Maps a person approval id to its certified person id; the result is nullable.
 */
namespace BririNia.Application.Features.PersonApprovals;

public interface IPersonApprovalHistoryIdentityQuery
{
    Task<int?> GetCertifiedPersonIdAsync(int personApprovalId, CancellationToken cancellationToken = default);
}
