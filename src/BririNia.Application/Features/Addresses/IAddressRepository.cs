/*
 * Deletes an address by id, and the bool reports the outcome.
 */
namespace BririNia.Application.Features.Addresses;

public interface IAddressRepository
{
    Task<bool> DeleteAddressAsync(int id, CancellationToken cancellationToken);
}
