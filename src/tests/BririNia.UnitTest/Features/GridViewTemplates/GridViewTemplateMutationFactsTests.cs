/*
 * Checks the read-only facts consulted before template changes: name clashes, employee lookup by
 * normalized email and template ownership, all against the shared seed.
 */
using BririNia.Application.Features.GridViewTemplates;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.GridViewTemplates;

public class GridViewTemplateMutationFactsTests
{
    /// <summary>
    /// Only template 2 matches owner 1, key "reports/a" and name "Mine delt". Upper case still
    /// matches, and excluding unrelated id 6 still finds it. Excluding id 2 hides it, and another
    /// owner or key finds nothing.
    /// </summary>
    [Theory]
    [InlineData(1, "reports/a", "MINE DELT", null, true)]
    [InlineData(1, "reports/a", "Mine delt", 2, false)]
    [InlineData(1, "reports/a", "Mine delt", 6, true)]
    [InlineData(2, "reports/a", "Mine delt", null, false)]
    [InlineData(1, "reports/b", "Mine delt", null, false)]
    public async Task TemplateNameExistsAsync_MatchesTheOwnersNameOnTheKeyIgnoringCase_ExceptTheTemplateItself(
        int ownerEmployeeId, string storageKey, string name, int? currentTemplateId, bool expected)
    {
        var (_, services) = await GridViewTemplateSeed.CreateAsync();

        var exists = await services.GetRequiredService<IGridViewTemplateMutationFacts>().TemplateNameExistsAsync(
            ownerEmployeeId, storageKey, name, currentTemplateId, TestContext.Current.CancellationToken);

        exists.ShouldBe(expected);
    }

    /// <summary>
    /// Employee 2's address is found. The former employee 5's address and an address matching no
    /// one are dropped, and no input gives no employees.
    /// </summary>
    [Theory]
    [InlineData(new[] { "kari@sertifisering.example", "eva@sertifisering.example", "ukjent@sertifisering.example" }, new[] { 2 })]
    [InlineData(new string[0], new int[0])]
    public async Task GetActiveEmployeesByNormalizedEmailAsync_FindsCurrentEmployeesByNormalizedEmail(string[] normalizedEmails, int[] expectedIds)
    {
        var (_, services) = await GridViewTemplateSeed.CreateAsync();

        var employees = await services.GetRequiredService<IGridViewTemplateMutationFacts>().GetActiveEmployeesByNormalizedEmailAsync(
            normalizedEmails, TestContext.Current.CancellationToken);

        employees.Select(employee => employee.EmployeeId).ShouldBe(expectedIds);
        // On the empty row this holds trivially; on the first it confirms the found employee
        // carries its normalized address.
        employees.ShouldAllBe(employee => employee.NormalizedEmail == "kari@sertifisering.example");
    }

    [Theory]
    [InlineData(4, 3)]
    [InlineData(99, null)]
    public async Task GetTemplateOwnershipAsync_ReturnsTheTemplatesOwner(int id, int? expectedOwnerEmployeeId)
    {
        var (_, services) = await GridViewTemplateSeed.CreateAsync();

        var ownership = await services.GetRequiredService<IGridViewTemplateMutationFacts>().GetTemplateOwnershipAsync(id, TestContext.Current.CancellationToken);

        // Ownership is a record compared by value, so template 4 must come back as its id with
        // owner 3, and an unknown id as null.
        ownership.ShouldBe(expectedOwnerEmployeeId is null ? null : new GridViewTemplateOwnership(id, expectedOwnerEmployeeId.Value));
    }
}
