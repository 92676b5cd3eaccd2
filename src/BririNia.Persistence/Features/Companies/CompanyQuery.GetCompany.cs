/*
 * Reads one company by id as a CompanyDto through the class's _dbContext, together with its active
 * addresses, main address first. The query is a single Entity Framework Core projection, so it is
 * translated to SQL and returns no tracked entities.
 */
using BririNia.Application.Features.Companies;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Companies;

public sealed partial class CompanyQuery : ICompanyReadModel
{
    /// <summary>
    /// Returns null when no company has the id, and SingleOrDefaultAsync throws if more than one
    /// row matches.
    /// </summary>
    public async Task<CompanyDto> GetCompanyAsync(int id, CancellationToken cancellationToken = default)
    {
        // A null Name or OrgNumber becomes an empty string. Inactive addresses are dropped, so
        // every returned address has IsActive true. Sorting descending on the bool puts true
        // before false: with two active addresses where only the second is main, the main one
        // comes out at index 0.
        return await _dbContext.Companies
            .Where(c => c.Id == id)
            .Select(c => new CompanyDto
            {
                Id = c.Id,
                Name = c.Name ?? string.Empty,
                OrgNumber = c.OrgNumber ?? string.Empty,
                IsActive = c.IsActive,
                CompanyAddress = c.CompanyAdresses
                    .Where(a => a.IsActive)
                    .OrderByDescending(a => a.IsMainAddress)
                    .Select(a => new CompanyAddressDto
                    {
                        Id = a.Id,
                        Address = a.Adress,
                        PostalCode = a.Postnummer,
                        City = a.Poststed,
                        Country = a.Land,
                        IsMainAddress = a.IsMainAddress,
                        IsActive = a.IsActive,
                        CreatedByUser = a.CreatedByUser,
                        CreatedAt = a.CreatedAt,
                        ModifiedByUser = a.ModifiedByUser,
                        ModifiedAt = a.ModifiedAt
                    }).ToList(),
                CreatedByUser = c.CreatedByUser,
                CreatedAt = c.CreatedAt,
                ModifiedByUser = c.ModifiedByUser,
                ModifiedAt = c.ModifiedAt
            })
            .SingleOrDefaultAsync(cancellationToken);
    }
}
