/*
 * Supplies what is needed to prefill an approval from an application. It returns the source
 * submission within an access scope, a company resolved from a known id or an organisation number,
 * and a discipline id looked up by name. ApplicationCompanyResolution keeps a Resolved flag beside
 * its nullable id.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Applications;

public interface IApplicationApprovalPrefillQuery
{
    Task<ApplicationPrefillSource?> GetSourceAsync(Guid id, ApplicationReadAccessScope accessScope, CancellationToken cancellationToken = default);

    Task<ApplicationCompanyResolution> ResolveCompanyAsync(int? resolvedCompanyId, string? orgNumber, CancellationToken cancellationToken = default);

    Task<int?> ResolveDisciplineIdByNameAsync(string? disciplineName, CancellationToken cancellationToken = default);
}

public sealed record ApplicationPrefillSource(
    ApprovalTypeId ApprovalTypeId,
    string? PersonApprovalSubtype,
    int? CompanyId,
    string? CompanyName,
    string? CompanyOrgNumber,
    string PayloadJson,
    IReadOnlyList<int> ProductGroupIds,
    int? AssignedHeadOfResearchId);

public sealed record ApplicationCompanyResolution(int? CompanyId, bool Resolved);
