/*
 * Builds read-only access request views with EF Core: a list filtered by status and sorted newest
 * first, and a single request with the target person's company links added. Both use the shared
 * AccessRequestProjection expression so the database returns DTOs directly. The detail view then
 * runs a second query and overwrites TargetPersonCompanies with its result.
 */
using BririNia.Application.Features.AccessRequests;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.AccessRequests;

/// <summary>
/// EF Core projection of access request review documents, including the current
/// company links of the request's target person.
/// </summary>
public sealed class AccessRequestQuery(CertContext context) : IAccessRequestQuery
{
    public async Task<AccessRequestListResultDto> ListAsync(
        AccessRequestStatus? status,
        CancellationToken cancellationToken = default)
    {
        IQueryable<AccessRequest> requests = context.AccessRequests.AsNoTracking();
        if (status.HasValue)
        {
            requests = requests.Where(request => request.Status == status.Value);
        }

        // The total is counted on the filtered query, so it matches the number of items returned,
        // as the list is not paged.
        int total = await requests.CountAsync(cancellationToken);
        List<AccessRequestDto> items = await requests
            .OrderByDescending(request => request.SubmittedAt)
            .Select(AccessRequestProjection.Expression)
            .ToListAsync(cancellationToken);

        return new AccessRequestListResultDto
        {
            Items = items,
            Total = total
        };
    }

    public async Task<AccessRequestDto?> GetAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        AccessRequestDto? request = await context.AccessRequests
            .AsNoTracking()
            .Where(candidate => candidate.Id == id)
            .Select(AccessRequestProjection.Expression)
            .FirstOrDefaultAsync(cancellationToken);

        if (request is null)
        {
            return null;
        }

        request.TargetPersonCompanies = await GetTargetPersonCompaniesAsync(
            request.TargetPersonId,
            cancellationToken);
        return request;
    }

    private async Task<IReadOnlyList<AccessRequestCompanyLinkDto>> GetTargetPersonCompaniesAsync(
        int? targetPersonId,
        CancellationToken cancellationToken)
    {
        // A request with no target person gets an empty list without querying the database.
        if (!targetPersonId.HasValue)
        {
            return [];
        }

        // Lists every company the person is currently linked to, ordered by company name,
        // regardless of the request's own company.
        return await context.CompanyPeople
            .AsNoTracking()
            .Where(link => link.PersonId == targetPersonId.Value)
            .OrderBy(link => link.Company.Name)
            .Select(link => new AccessRequestCompanyLinkDto(
                link.CompanyId,
                link.Company.Name
            ))
            .ToListAsync(cancellationToken);
    }
}
