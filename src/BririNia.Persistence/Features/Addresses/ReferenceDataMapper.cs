/*
 * Converts address type entities into DTOs that carry only Id and Name; AddressTypeQuery uses the
 * list form on its query results.
 */
using BririNia.Application.Features.Addresses;
using BririNia.Domain.Model;

namespace BririNia.Persistence.Features.Addresses;

public static class ReferenceDataMapper
{
    public static AddressTypeDto ToAddressTypeDto(AddressType addressType)
    {
        return new AddressTypeDto
        {
            Id = addressType.Id,
            Name = addressType.Name
        };
    }

    public static List<AddressTypeDto> ToAddressTypeDtos(IEnumerable<AddressType> addressTypes)
    {
        // An empty input yields an empty list, never null.
        return addressTypes.Select(ToAddressTypeDto).ToList();
    }
}
