/*
 * Seeds a test context with employees and grid view templates, and returns it with a scoped
 * service provider whose TimeProvider is pinned to Now. Tests use the context to check stored rows
 * and the provider to resolve the services under test.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;

namespace BririNia.UnitTest.Features.GridViewTemplates;

// Employees 1 (Ola), 2 (Kari), 3 (Per, Kari's head of research), 4 (Nina) and 5 (Eva, a former employee), and templates
// 1–7 on the storage keys "reports/a" and "reports/b", updated on day 1–7 of January 2026.
internal static class GridViewTemplateSeed
{
    /// <summary>
    /// A fixed UTC instant. The repository tests expect created, updated and share times to equal
    /// it exactly.
    /// </summary>
    public static readonly DateTime Now = new(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);

    public static async Task<(CertContext DbContext, IServiceProvider Services)> CreateAsync()
    {
        var dbContext = TestCertContextFactory.Create();
        dbContext.Employees.AddRange(
            Employee(1, "Ola", "Olsen"),
            Employee(2, "Kari", "Lund", headOfResearchId: 3),
            Employee(3, "Per", "Berg"),
            Employee(4, "Nina", "Dahl"),
            Employee(5, "Eva", "Moe", formerEmployee: true));
        dbContext.GridViewTemplates.AddRange(
            Template(1, 2, "reports/a", "Mine", GridViewTemplateVisibility.Private, day: 1),
            Template(2, 1, "reports/a", "Mine delt", GridViewTemplateVisibility.Shared, day: 3, sharedWith: [2, 4]),
            Template(3, 4, "reports/b", "Alle", GridViewTemplateVisibility.Public, day: 2),
            Template(4, 3, "reports/b", "Gruppe", GridViewTemplateVisibility.ResearchGroup, day: 4),
            Template(5, 4, "reports/a", "Annen gruppe", GridViewTemplateVisibility.ResearchGroup, day: 5),
            Template(6, 1, "reports/a", "Privat", GridViewTemplateVisibility.Private, day: 6),
            Template(7, 1, "reports/b", "Delt med Nina", GridViewTemplateVisibility.Shared, day: 7, sharedWith: [4]));
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);

        // The clock registration is passed to Build with the context. The provider is taken from a
        // scope so that scoped services resolve.
        var services = new ServiceCollection().AddSingleton<TimeProvider>(new FixedTimeProvider(Now));
        return (dbContext, TestServiceProviderFactory.Build(dbContext, services).CreateScope().ServiceProvider);
    }

    /// <summary>
    /// Email keeps the first name's capital and a mixed-case domain, while NormalizedEmail is all
    /// lower case. The lookup and mapping tests rely on that difference. Current staff get null
    /// rather than false for FormerEmployee.
    /// </summary>
    private static Employee Employee(int id, string firstName, string lastName, int? headOfResearchId = null, bool formerEmployee = false) => new()
    {
        Id = id,
        FirstName = firstName,
        LastName = lastName,
        UserName = firstName.ToLowerInvariant(),
        Email = $"{firstName}@Sertifisering.example",
        NormalizedEmail = $"{firstName.ToLowerInvariant()}@sertifisering.example",
        HeadOfResearchId = headOfResearchId,
        FormerEmployee = formerEmployee ? true : null
    };

    /// <summary>
    /// The payload embeds the id, so template 2 holds {"template":2}. Created and updated times are
    /// both midnight UTC on the given January day, which sets the list order. Shares name only the
    /// employee and are linked to the template through the collection.
    /// </summary>
    private static GridViewTemplate Template(
        int id, int ownerEmployeeId, string storageKey, string name, GridViewTemplateVisibility visibility, int day, int[]? sharedWith = null) => new()
    {
        Id = id,
        OwnerEmployeeId = ownerEmployeeId,
        StorageKey = storageKey,
        Name = name,
        PayloadJson = $"{{\"template\":{id}}}",
        Visibility = visibility,
        CreatedAt = new DateTime(2026, 1, day, 0, 0, 0, DateTimeKind.Utc),
        UpdatedAt = new DateTime(2026, 1, day, 0, 0, 0, DateTimeKind.Utc),
        Shares = (sharedWith ?? []).Select(employeeId => new GridViewTemplateShare { EmployeeId = employeeId }).ToList()
    };

    /// <summary>
    /// Only GetUtcNow is overridden; the UTC DateTime converts to an offset of zero.
    /// </summary>
    private sealed class FixedTimeProvider(DateTime now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => new(now);
    }
}
