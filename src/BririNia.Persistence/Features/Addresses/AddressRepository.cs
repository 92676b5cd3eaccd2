/*
 * Deletes one address by primary key and reports whether it existed, so callers can tell a missing
 * id from a completed delete.
 */
using BririNia.Application.Features.Addresses;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.Addresses;

public sealed class AddressRepository : IAddressRepository
{
    private readonly CertContext _dbContext;

    public AddressRepository(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<bool> DeleteAddressAsync(int id, CancellationToken cancellationToken)
    {
        // FindAsync checks entities already tracked by this context before querying the database.
        var address = await _dbContext.Addresses.FindAsync([id], cancellationToken);
        if (address is null)
        {
            return false;
        }

        _dbContext.Addresses.Remove(address);
        await _dbContext.SaveChangesAsync(cancellationToken);
        return true;
    }
}
