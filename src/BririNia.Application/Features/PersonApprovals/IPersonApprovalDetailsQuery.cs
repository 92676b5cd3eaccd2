/*
 * Loads one person approval by id, or returns null.
 */
namespace BririNia.Application.Features.PersonApprovals;

public interface IPersonApprovalDetailsQuery
{
    Task<PersonApprovalDto?> GetPersonApprovalAsync(int id, CancellationToken cancellationToken);
}
