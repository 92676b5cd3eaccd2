/*
 * Returns a candidate status plus an optional number for one approval discipline.
 */
namespace BririNia.Application.Features.PersonApprovals;

public interface IPersonApprovalNumberQuery
{
    Task<PersonApprovalNumberCandidate> GetNextNumberCandidateAsync(int approvalDisciplineId, CancellationToken cancellationToken);
}
