/*
 * Sets up applicant logins from a submission, either linking a product applicant to a company or
 * granting a certificate holder login; each returns a nullable string.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.Applications;

public interface IApplicantAccountRepository
{
    Task<string?> LinkProductApplicantAsync(
        ApplicationSubmission submission,
        int companyId,
        CancellationToken cancellationToken = default);

    Task<string?> GrantCertificateHolderLoginAsync(
        ApplicationSubmission submission,
        int personApprovalId,
        CancellationToken cancellationToken = default);
}
