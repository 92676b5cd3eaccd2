/*
 * Reads the data needed to prefill an approval from an application submission, and maps a company
 * org number or a discipline name to a stored id. Every query runs without change tracking.
 * Submission reads pass through the read access scope before matching the id, so an out-of-scope
 * id returns null, the same as a missing one.
 */
using BririNia.Application.Features.Applications;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Applications;

public sealed class ApplicationApprovalPrefillQuery(Model.CertContext context) : IApplicationApprovalPrefillQuery
{
    /// <summary>
    /// Projects only the needed columns. Company name and org number are null when no company is
    /// linked, and product groups come back as a list of ids.
    /// </summary>
    public Task<ApplicationPrefillSource?> GetSourceAsync(Guid id, ApplicationReadAccessScope accessScope, CancellationToken cancellationToken = default) => context.ApplicationSubmissions
        .AsNoTracking()
        .ApplyReadAccessScope(accessScope)
        .Where(submission => submission.Id == id)
        .Select(submission => new ApplicationPrefillSource(
            submission.ApprovalTypeId,
            submission.PersonApprovalSubtype,
            submission.CompanyId,
            submission.Company != null ? submission.Company.Name : null,
            submission.Company != null ? submission.Company.OrgNumber : null,
            submission.PayloadJson,
            submission.ProductGroups.Select(link => link.ProductGroupId).ToList(),
            submission.AssignedHeadOfResearchId))
        .FirstOrDefaultAsync(cancellationToken);

    public async Task<ApplicationCompanyResolution> ResolveCompanyAsync(int? resolvedCompanyId, string? orgNumber, CancellationToken cancellationToken = default)
    {
        // An id that is already resolved wins without any database call, even when an org number
        // is also given.
        if (resolvedCompanyId is not null)
        {
            return new ApplicationCompanyResolution(resolvedCompanyId.Value, true);
        }

        if (string.IsNullOrWhiteSpace(orgNumber))
        {
            return new ApplicationCompanyResolution(null, false);
        }

        // Only plain spaces are removed, so "123 456 789" matches a stored "123456789", but tabs
        // or dashes still count.
        var normalized = orgNumber.Replace(" ", string.Empty);
        // Two rows are enough to tell a single match from several. A duplicate org number gives an
        // unresolved result instead of picking one company.
        var ids = await context.Companies
            .AsNoTracking()
            .Where(company => ((company.OrgNumber ?? string.Empty).Replace(" ", string.Empty) == normalized))
            .OrderBy(company => company.Id)
            .Select(company => company.Id)
            .Take(2)
            .ToListAsync(cancellationToken);

        return ids.Count == 1
            ? new ApplicationCompanyResolution(ids[0], true)
            : new ApplicationCompanyResolution(null, false);
    }

    /// <summary>
    /// Matches the exact name as compared by the database, and returns null when no discipline
    /// matches.
    /// </summary>
    public Task<int?> ResolveDisciplineIdByNameAsync(string? disciplineName, CancellationToken cancellationToken = default) => context.ApprovalDisciplines
        .AsNoTracking()
        .Where(discipline => discipline.Name == disciplineName)
        .Select(discipline => (int?)discipline.Id)
        .FirstOrDefaultAsync(cancellationToken);
}
