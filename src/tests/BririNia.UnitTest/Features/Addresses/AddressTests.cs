/*
 * Tests IAddressTypeQuery listing address types and IAddressRepository deleting by id, each
 * resolved from a provider over a freshly seeded context. Deleting reports whether a row existed.
 */
using BririNia.Application.Features.Addresses;
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Addresses;

public class AddressTests
{
    [Fact]
    public async Task GetAddressTypesAsync_ReturnsTheAddressTypes()
    {
        var dbContext = TestCertContextFactory.Create();
        dbContext.AddressTypes.AddRange(new AddressType { Id = 1, Name = "Besøksadresse" }, new AddressType { Id = 2, Name = "Postadresse" });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IAddressTypeQuery>();

        var result = await query.GetAddressTypesAsync(TestContext.Current.CancellationToken);

        // Order is ignored, since the query is only expected to return both types.
        result.Select(type => (type.Id, type.Name)).ShouldBe([(1, "Besøksadresse"), (2, "Postadresse")], ignoreOrder: true);
    }

    /// <summary>
    /// Id 1 exists, so the call returns true and leaves id 2. Id 99 does not, so it returns false
    /// and leaves both rows.
    /// </summary>
    [Theory]
    [InlineData(1, true, new[] { 2 })]
    [InlineData(99, false, new[] { 1, 2 })]
    public async Task DeleteAddressAsync_DeletesTheAddressIfItExists(int addressId, bool expected, int[] remainingIds)
    {
        var dbContext = TestCertContextFactory.Create();
        dbContext.Addresses.AddRange(
            new Address { Id = 1, CompanyId = 3, AddressTypeId = 1, Address1 = "Storgata 1", ZipCode = "0155", City = "Oslo" },
            new Address { Id = 2, CompanyId = 3, AddressTypeId = 2, Address1 = "Postboks 12", ZipCode = "0101", City = "Oslo" });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IAddressRepository>();

        var deleted = await repository.DeleteAddressAsync(addressId, TestContext.Current.CancellationToken);

        deleted.ShouldBe(expected);
        (await dbContext.Addresses.Select(address => address.Id).ToListAsync(TestContext.Current.CancellationToken)).ShouldBe(remainingIds, ignoreOrder: true);
    }
}
