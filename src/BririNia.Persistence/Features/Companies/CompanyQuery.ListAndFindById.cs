/*
 * Answers company read queries with no change tracking, building each DTO inside the database
 * query so only the needed columns are read. Both methods go through the class's context.
 */
using BririNia.Application.Common.Abstractions;
using BririNia.Application.Features.Companies;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Companies;

/// <summary>
/// Reads the company list/details (read-only, no change tracking).
/// </summary>
public sealed partial class CompanyQuery : ICompanyReadModel
{
    /// <inheritdoc />
    public async Task<List<CompanyListPageDto>> ListAsync(CancellationToken cancellationToken = default)
    {
        // Sorting by name before projecting returns the list alphabetically. The list DTO leaves
        // out the related person and partner ids.
        return await context.Companies
            .AsNoTracking()
            .OrderBy(x => x.Name)
            .Select(x => new CompanyListPageDto(
                x.Id,
                x.Name,
                x.DomainId,
                x.IsUnlimited,
                x.MaxUsers,
                x.CreateDate))
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<CompanyDto?> FindByIdAsync(int id, CancellationToken cancellationToken = default)
    {
        // Filtering on the id and taking the first match yields null for an unknown id instead of
        // throwing.
        return await context.Companies
            .AsNoTracking()
            .Where(x => x.Id == id)
            .Select(x => new CompanyDto(
                x.Id,
                x.Name,
                x.DomainId,
                x.SalePersonId,
                x.EndUserId,
                x.InternalSaleId,
                x.PartnerId,
                x.PartnerAdminId,
                x.IsUnlimited,
                x.MaxUsers,
                x.CreateDate))
            .FirstOrDefaultAsync(cancellationToken);
    }
}
