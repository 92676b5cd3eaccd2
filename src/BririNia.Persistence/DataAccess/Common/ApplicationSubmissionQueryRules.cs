using System.Linq.Expressions;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;

namespace BririNia.Persistence.DataAccess.Common;

internal static class ApplicationSubmissionQueryRules
{
    // Active as the work queue reads it: not archived, neither accepted nor rejected.
    internal static readonly Expression<Func<ApplicationSubmission, bool>> IsActiveRule = submission =>
        submission.ArchivedAt == null
        && submission.Status != ApplicationStatus.Accepted
        && submission.Status != ApplicationStatus.Rejected;

    // The applicant's person when the submission is linked to one, else the name the applicant gave.
    internal static readonly Expression<Func<ApplicationSubmission, string>> ApplicantNameRule = submission =>
        submission.Applicant != null
            ? submission.Applicant.FirstName + " " + submission.Applicant.LastName
            : submission.ApplicantName ?? string.Empty;

    [ExpandsTo(nameof(IsActiveRule))]
    internal static bool IsActive(this ApplicationSubmission submission) =>
        throw QueryExpansion.PlaceholderCalled(nameof(ApplicationSubmissionQueryRules), nameof(IsActive));

    [ExpandsTo(nameof(ApplicantNameRule))]
    internal static string ApplicantName(this ApplicationSubmission submission) =>
        throw QueryExpansion.PlaceholderCalled(nameof(ApplicationSubmissionQueryRules), nameof(ApplicantName));

    // Nothing in the model marks a submission as unverified: every stored submission counts.
    internal static IQueryable<ApplicationSubmission> WhereVerified(this IQueryable<ApplicationSubmission> submissions) => submissions;
}
