/*
 * Read-only lookup lists: scopes, approval types and statuses, countries, CPR groups, follow-up
 * frequencies, results and types, and groups.
 */
using BririNia.Application.Features.Addresses;
using BririNia.Application.Features.FollowUps;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.ProductGroups;

namespace BririNia.Application.Features.Lookup;

/// <summary>
/// Every method here requires a cancellation token; none gives it a default.
/// </summary>
public interface ILookupQuery
{
    /// <summary>
    /// Scopes come either all at once or limited to one approval discipline by the next method.
    /// </summary>
    Task<List<ScopeDto>> GetScopesAsync(CancellationToken cancellationToken);
    Task<List<ScopeDto>> GetScopesForApprovalDisciplineAsync(int approvalDisciplineId, CancellationToken cancellationToken);
    Task<List<ApprovalTypeDto>> GetApprovalTypesAsync(CancellationToken cancellationToken);
    Task<List<ApprovalStatusDto>> GetApprovalStatusesAsync(CancellationToken cancellationToken);
    Task<List<CountryDto>> GetCountriesAsync(CancellationToken cancellationToken);
    Task<List<CprGroupDto>> GetCprGroupsAsync(CancellationToken cancellationToken);
    Task<List<FollowUpFrequencyDto>> GetFollowUpFrequenciesAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Follow-up results also appear nested inside each FollowUpTypeDto from GetFollowUpTypesAsync.
    /// </summary>
    Task<List<FollowUpResultDto>> GetFollowUpResultsAsync(CancellationToken cancellationToken);
    Task<List<FollowUpTypeDto>> GetFollowUpTypesAsync(CancellationToken cancellationToken);
    Task<List<GroupDto>> GetGroupsAsync(CancellationToken cancellationToken);
}
