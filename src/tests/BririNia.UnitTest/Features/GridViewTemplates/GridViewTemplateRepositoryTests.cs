/*
 * Exercises the template repository's create, update and delete operations on the shared seed.
 * Each test checks both the returned view and the rows left in the context. Times come from the
 * seed's fixed clock, so every written timestamp equals GridViewTemplateSeed.Now.
 */
using BririNia.Application.Features.GridViewTemplates;
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.GridViewTemplates;

public class GridViewTemplateRepositoryTests
{
    [Fact]
    public async Task CreateTemplateAsync_SavesTheTemplateAndItsShares_AndReturnsIt()
    {
        var (dbContext, services) = await GridViewTemplateSeed.CreateAsync();
        // Employee 2 creates a shared template for employees 3 and 4.
        var data = new GridViewTemplateMutationData("reports/c", "Ny", "{}", GridViewTemplateVisibility.Shared, [3, 4]);

        var created = await services.GetRequiredService<IGridViewTemplateRepository>().CreateTemplateAsync(data, 2, TestContext.Current.CancellationToken);

        (created.StorageKey, created.Name, created.PayloadJson, created.Visibility).ShouldBe(("reports/c", "Ny", "{}", GridViewTemplateVisibility.Shared));
        (created.CreatedAt, created.UpdatedAt).ShouldBe((GridViewTemplateSeed.Now, GridViewTemplateSeed.Now));
        (created.IsOwnedByCurrentUser, created.OwnerName).ShouldBe((true, "Kari Lund"));
        // Employee 4's email comes before employee 3's, the reverse of the input ids, so this list
        // is not in share order.
        created.SharedWithEmployeeEmails.ShouldBe(["nina@sertifisering.example", "per@sertifisering.example"]);
        // Reading back with AsNoTracking and Include checks what was stored: the owner, and one
        // share per employee stamped with the fixed clock.
        var saved = await dbContext.GridViewTemplates.AsNoTracking().Include(template => template.Shares)
            .SingleAsync(template => template.Id == created.Id, TestContext.Current.CancellationToken);
        saved.OwnerEmployeeId.ShouldBe(2);
        saved.Shares.Select(share => (share.EmployeeId, share.CreatedAt)).ShouldBe([(3, GridViewTemplateSeed.Now), (4, GridViewTemplateSeed.Now)], ignoreOrder: true);
    }

    [Fact]
    public async Task UpdateTemplateAsync_ReplacesTheValuesAndTheShares()
    {
        var (dbContext, services) = await GridViewTemplateSeed.CreateAsync();
        // Template 2 belongs to employee 1 and is shared with 2 and 4. The update moves it to key
        // "reports/b", clears the payload and narrows the shares to employee 3.
        var data = new GridViewTemplateMutationData("reports/b", "Omdøpt", null, GridViewTemplateVisibility.Shared, [3]);

        var updated = await services.GetRequiredService<IGridViewTemplateRepository>().UpdateTemplateAsync(2, data, 1, TestContext.Current.CancellationToken);

        // The creation time stays January 3, while only the update time moves to Now.
        updated.ShouldNotBeNull();
        (updated.Id, updated.StorageKey, updated.Name, updated.PayloadJson, updated.IsOwnedByCurrentUser).ShouldBe((2, "reports/b", "Omdøpt", null, true));
        (updated.CreatedAt, updated.UpdatedAt).ShouldBe((new DateTime(2026, 1, 3), GridViewTemplateSeed.Now));
        // The share query confirms the old shares of employees 2 and 4 were removed, not just
        // joined by the new one.
        updated.SharedWithEmployeeEmails.ShouldBe(["per@sertifisering.example"]);
        (await dbContext.GridViewTemplateShares.AsNoTracking().Where(share => share.GridViewTemplateId == 2).Select(share => share.EmployeeId)
            .ToListAsync(TestContext.Current.CancellationToken)).ShouldBe([3]);
    }

    [Fact]
    public async Task UpdateTemplateAsync_MissingTemplate_ReturnsNull()
    {
        var (_, services) = await GridViewTemplateSeed.CreateAsync();
        // An unknown id gives null rather than creating a template.
        var data = new GridViewTemplateMutationData("reports/a", "X", null, GridViewTemplateVisibility.Private, []);

        var updated = await services.GetRequiredService<IGridViewTemplateRepository>().UpdateTemplateAsync(99, data, 1, TestContext.Current.CancellationToken);

        updated.ShouldBeNull();
    }

    /// <summary>
    /// Seven templates are seeded, so a delete leaves six and a miss leaves seven.
    /// </summary>
    [Theory]
    [InlineData(6, true)]
    [InlineData(99, false)]
    public async Task DeleteTemplateAsync_DeletesAnExistingTemplate(int id, bool expected)
    {
        var (dbContext, services) = await GridViewTemplateSeed.CreateAsync();

        var deleted = await services.GetRequiredService<IGridViewTemplateRepository>().DeleteTemplateAsync(id, TestContext.Current.CancellationToken);

        deleted.ShouldBe(expected);
        (await dbContext.GridViewTemplates.CountAsync(TestContext.Current.CancellationToken)).ShouldBe(expected ? 6 : 7);
    }

    /// <summary>
    /// Owner 1 has templates 2 and 6 on "reports/a", so both go. Template 7 on "reports/b" and
    /// template 1 of owner 2 on the same key remain. A key the owner never used deletes nothing.
    /// </summary>
    [Theory]
    [InlineData(1, "reports/a", 2, new[] { 1, 3, 4, 5, 7 })]
    [InlineData(1, "reports/c", 0, new[] { 1, 2, 3, 4, 5, 6, 7 })]
    public async Task DeleteTemplatesByStorageKeyAsync_DeletesOnlyTheOwnersTemplatesOfThatKey(int ownerEmployeeId, string storageKey, int expected, int[] remainingIds)
    {
        var (dbContext, services) = await GridViewTemplateSeed.CreateAsync();

        var count = await services.GetRequiredService<IGridViewTemplateRepository>().DeleteTemplatesByStorageKeyAsync(ownerEmployeeId, storageKey, TestContext.Current.CancellationToken);

        count.ShouldBe(expected);
        (await dbContext.GridViewTemplates.Select(template => template.Id).OrderBy(id => id).ToListAsync(TestContext.Current.CancellationToken)).ShouldBe(remainingIds);
    }
}
