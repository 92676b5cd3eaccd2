/*
 * ClaimNextAsync claims the next number for a discipline. TryClaimAsync attempts one given number
 * and returns whether it succeeded. Both take a generated-or-manual origin.
 */
namespace BririNia.Application.Features.PersonApprovals;

public interface IPersonApprovalNumberRegistry
{
    Task<PersonApprovalNumberCandidate> ClaimNextAsync(
        int approvalDisciplineId,
        PersonApprovalNumberClaimOrigin origin,
        CancellationToken cancellationToken = default);

    Task<bool> TryClaimAsync(
        string number,
        PersonApprovalNumberClaimOrigin origin,
        CancellationToken cancellationToken = default);
}
