/*
 * Narrows a query of application submissions to the rows a read scope permits. It is an extension
 * method that composes a filter onto the query without running it.
 */
using BririNia.Application.Features.Applications;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;

namespace BririNia.Persistence.Features.Applications;

internal static class ApplicationSubmissionAccessScope
{
    internal static IQueryable<ApplicationSubmission> ApplyReadAccessScope(
        this IQueryable<ApplicationSubmission> submissions,
        ApplicationReadAccessScope scope)
    {
        // CanReadAll returns the query untouched, so even archived submissions stay in.
        if (scope.CanReadAll)
        {
            return submissions;
        }

        // Unarchived rows match through either of two branches. With AssignedProductsOnly, a
        // non-generic submission is kept when it is assigned to scope.EmployeeId and is not
        // approved with a Valid processed approval. With CanReadPeople, a generic-product
        // submission is kept. If both flags are false, no rows match.
        return submissions.Where(submission =>
            submission.ArchivedAt == null &&
            (
                (
                    scope.AssignedProductsOnly &&
                    submission.ApprovalTypeId != ApprovalTypeId.GenericProductApproval &&
                    submission.AssignedHeadOfResearchId == scope.EmployeeId &&
                    !(
                        submission.Status == ApplicationStatus.Approved &&
                        submission.ProcessedApproval != null &&
                        submission.ProcessedApproval.ApprovalStatusId == (int)ApprovalStatusId.Valid
                    )
                ) ||
                (
                    scope.CanReadPeople &&
                    submission.ApprovalTypeId == ApprovalTypeId.GenericProductApproval
                )
            ));
    }
}
