/*
 * Checks which grid view templates an employee may list, and how each is mapped, using the shared
 * seed. Expected ids run in storage-key order and, within a key, newest update first.
 */
using BririNia.Application.Features.GridViewTemplates;
using BririNia.Domain.Model;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.GridViewTemplates;

public class GridViewTemplateListQueryTests
{
    /// <summary>
    /// Employee 2 sees own template 1, template 2 shared with them and public 3, plus 4 only when
    /// head of research 3 is given. Sorted, key a gives 2 (day 3) then 1 (day 1), and key b gives 4
    /// then 3. The padded key is trimmed to match "reports/b". Employee 4 sees own group template 5
    /// and shared 2, but not private 1 or 6.
    /// </summary>
    [Theory]
    [InlineData(2, 3, null, new[] { 2, 1, 4, 3 })]
    [InlineData(2, null, null, new[] { 2, 1, 3 })]
    [InlineData(2, 3, " reports/b ", new[] { 4, 3 })]
    [InlineData(4, null, "reports/a", new[] { 5, 2 })]
    public async Task GetTemplatesAsync_ListsOwnSharedPublicAndHeadOfResearchTemplates_ByStorageKeyThenLatestFirst(
        int employeeId, int? headOfResearchId, string? storageKey, int[] expectedIds)
    {
        var (_, services) = await GridViewTemplateSeed.CreateAsync();

        var result = await services.GetRequiredService<IGridViewTemplateListQuery>().GetTemplatesAsync(
            new GridViewTemplateVisibilityScope(employeeId, headOfResearchId), storageKey, TestContext.Current.CancellationToken);

        result.Select(template => template.Id).ShouldBe(expectedIds);
    }

    [Fact]
    public async Task GetTemplatesAsync_MapsOwnerAndTheSharedEmployeesNormalizedEmails()
    {
        var (_, services) = await GridViewTemplateSeed.CreateAsync();

        var result = await services.GetRequiredService<IGridViewTemplateListQuery>().GetTemplatesAsync(
            new GridViewTemplateVisibilityScope(2, null), "reports/a", TestContext.Current.CancellationToken);

        // Template 2 is owned by employee 1, not the current user. The owner email keeps its
        // stored casing, while the share emails come from the normalized column.
        var shared = result[0];
        (shared.Id, shared.StorageKey, shared.Name, shared.PayloadJson, shared.Visibility).ShouldBe((2, "reports/a", "Mine delt", "{\"template\":2}", GridViewTemplateVisibility.Shared));
        (shared.CreatedAt, shared.UpdatedAt).ShouldBe((new DateTime(2026, 1, 3), new DateTime(2026, 1, 3)));
        (shared.IsOwnedByCurrentUser, shared.OwnerName, shared.OwnerEmail).ShouldBe((false, "Ola Olsen", "Ola@Sertifisering.example"));
        shared.SharedWithEmployeeEmails.ShouldBe(["kari@sertifisering.example", "nina@sertifisering.example"]);
        (result[1].Id, result[1].IsOwnedByCurrentUser, result[1].SharedWithEmployeeEmails.Count).ShouldBe((1, true, 0));
    }
}
