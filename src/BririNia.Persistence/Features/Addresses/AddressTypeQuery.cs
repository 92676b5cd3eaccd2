/*
 * Loads every address type as a read-only list and hands it to ReferenceDataMapper to become DTOs.
 */
using BririNia.Application.Features.Addresses;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Addresses;

public sealed class AddressTypeQuery : IAddressTypeQuery
{
    private readonly CertContext _dbContext;

    public AddressTypeQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<AddressTypeDto>> GetAddressTypesAsync(CancellationToken cancellationToken)
    {
        // AsNoTracking keeps the context from tracking these rows, and the whole table is read
        // before the mapping runs in memory.
        var addressTypes = await _dbContext.AddressTypes
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        return ReferenceDataMapper.ToAddressTypeDtos(addressTypes);
    }
}
