/*
 * Tests the additional e-mail recipient query and repository against a context seeded with
 * recipient 1 active and recipient 2 inactive. SeedAsync returns the context together with a
 * provider built on it, so RowsAsync reads back through the same context what the repository
 * saved. RowsAsync gives every row as an (Id, Email, IsActive) tuple in Id order. The tests cover
 * listing all recipients, listing active e-mails, creating a recipient, partly updating one and
 * deleting by id.
 */
using BririNia.Application.Features.Admin;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Admin;

public class AdditionalEmailRecipientTests
{
    /// <summary>
    /// Every test seeds its own fresh context, so the ids 1 and 2 and their flags are known.
    /// </summary>
    private static async Task<(CertContext DbContext, IServiceProvider Services)> SeedAsync()
    {
        var dbContext = TestCertContextFactory.Create();
        dbContext.AdditionalEmailRecipients.AddRange(
            new AdditionalEmailRecipient { Id = 1, Email = "post@sertifisering.example", IsActive = true },
            new AdditionalEmailRecipient { Id = 2, Email = "arkiv@sertifisering.example", IsActive = false });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        return (dbContext, TestServiceProviderFactory.Create(dbContext));
    }

    /// <summary>
    /// Reads with no tracking and sorts by Id, so the expected tuple lists can be compared in
    /// order.
    /// </summary>
    private static async Task<List<(int, string, bool)>> RowsAsync(CertContext dbContext) =>
        (await dbContext.AdditionalEmailRecipients.AsNoTracking().OrderBy(recipient => recipient.Id).ToListAsync(TestContext.Current.CancellationToken))
            .Select(recipient => (recipient.Id, recipient.Email, recipient.IsActive))
            .ToList();

    [Fact]
    public async Task GetAllAsync_ListsEveryRecipient()
    {
        var (_, services) = await SeedAsync();

        var result = await services.GetRequiredService<IAdditionalEmailRecipientQuery>().GetAllAsync(TestContext.Current.CancellationToken);

        result.Select(recipient => (recipient.Id, recipient.Email, recipient.IsActive))
            .ShouldBe([(1, "post@sertifisering.example", true), (2, "arkiv@sertifisering.example", false)], ignoreOrder: true);
    }

    [Fact]
    public async Task GetActiveEmailsAsync_ListsOnlyTheActiveRecipients()
    {
        var (_, services) = await SeedAsync();

        var result = await services.GetRequiredService<IAdditionalEmailRecipientQuery>().GetActiveEmailsAsync(TestContext.Current.CancellationToken);

        result.ShouldBe(["post@sertifisering.example"]);
    }

    [Fact]
    public async Task CreateAsync_AddsAnActiveRecipient()
    {
        var (dbContext, services) = await SeedAsync();

        // A new recipient gets the next id, 3, and starts active.
        await services.GetRequiredService<IAdditionalEmailRecipientRepository>().CreateAsync("ny@sertifisering.example", TestContext.Current.CancellationToken);

        (await RowsAsync(dbContext)).Last().ShouldBe((3, "ny@sertifisering.example", true));
    }

    /// <summary>
    /// A null email or isActive leaves that value as it was. In the third case recipient 2 keeps
    /// false. An unknown id, 99, returns false and changes no row.
    /// </summary>
    [Theory]
    [InlineData(2, "ny@sertifisering.example", true, true, "ny@sertifisering.example", true)]
    [InlineData(2, null, true, true, "arkiv@sertifisering.example", true)]
    [InlineData(2, "ny@sertifisering.example", null, true, "ny@sertifisering.example", false)]
    [InlineData(99, "ny@sertifisering.example", true, false, "arkiv@sertifisering.example", false)]
    public async Task UpdateAsync_ChangesOnlyTheGivenValuesOfAnExistingRecipient(
        int id, string? email, bool? isActive, bool expected, string expectedEmail, bool expectedIsActive)
    {
        var (dbContext, services) = await SeedAsync();

        var updated = await services.GetRequiredService<IAdditionalEmailRecipientRepository>().UpdateAsync(id, email, isActive, TestContext.Current.CancellationToken);

        updated.ShouldBe(expected);
        (await RowsAsync(dbContext)).ShouldBe([(1, "post@sertifisering.example", true), (2, expectedEmail, expectedIsActive)]);
    }

    /// <summary>
    /// Id 1 exists, so deleting returns true and leaves only id 2. Id 99 returns false and leaves
    /// both.
    /// </summary>
    [Theory]
    [InlineData(1, true, new[] { 2 })]
    [InlineData(99, false, new[] { 1, 2 })]
    public async Task DeleteAsync_RemovesAnExistingRecipient(int id, bool expected, int[] remainingIds)
    {
        var (dbContext, services) = await SeedAsync();

        var deleted = await services.GetRequiredService<IAdditionalEmailRecipientRepository>().DeleteAsync(id, TestContext.Current.CancellationToken);

        deleted.ShouldBe(expected);
        (await RowsAsync(dbContext)).Select(row => row.Item1).ShouldBe(remainingIds);
    }
}
