/*
 * Existence checks by id for each entity a person approval refers to: the issuer, employer,
 * standard, the approval itself and the certified person.
 */
namespace BririNia.Application.Features.PersonApprovals;

public interface IPersonApprovalMutationFacts
{
    Task<bool> IssuerExistsAsync(int issuerId, CancellationToken cancellationToken = default);

    Task<bool> EmployerExistsAsync(int employerId, CancellationToken cancellationToken = default);

    Task<bool> StandardExistsAsync(int standardId, CancellationToken cancellationToken = default);

    Task<bool> PersonApprovalExistsAsync(int personApprovalId, CancellationToken cancellationToken = default);

    Task<bool> CertifiedPersonExistsAsync(int certifiedPersonId, CancellationToken cancellationToken = default);
}
