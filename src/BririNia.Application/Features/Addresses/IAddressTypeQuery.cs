/*
 * Loads the address types as a list of AddressTypeDto.
 */
namespace BririNia.Application.Features.Addresses;

public interface IAddressTypeQuery
{
    Task<List<AddressTypeDto>> GetAddressTypesAsync(CancellationToken cancellationToken);
}
