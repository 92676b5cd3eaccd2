/*
 * Checks the lookup query's reference lists against a small seeded context, and the caching
 * between lookups and scope changes. SeedAsync saves the rows and returns the context with a
 * provider built over it; each test resolves ILookupQuery from that provider. Most lists are
 * compared ignoring order, so only content and mapped fields matter. The caching test writes both
 * directly to the context and through IScopeRepository to show which calls reread the store.
 */
using BririNia.Application.Features.Lookup;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Lookup;

public class LookupQueryTests
{
    private static async Task<(CertContext DbContext, IServiceProvider Services)> SeedAsync()
    {
        var dbContext = TestCertContextFactory.Create();
        // Only the CPR type sets descriptions, so the technical approval's come back null.
        dbContext.ApprovalTypes.AddRange(
            new ApprovalType { Id = ApprovalTypeId.Cpr, Code = "CPR", Name = "CPR", Description = "Byggevareforordningen", DescriptionEnglish = "Construction products" },
            new ApprovalType { Id = ApprovalTypeId.TechnicalApproval, Code = "TG", Name = "Teknisk godkjenning" });
        dbContext.ApprovalStatus.AddRange(new ApprovalStatus { Id = 1, Name = "Aktiv" }, new ApprovalStatus { Id = 2, Name = "Trukket" });
        dbContext.Countries.AddRange(new Country { Id = 1, Name = "Norge", Code = "NO" }, new Country { Id = 2, Name = "Sverige", Code = "SE" });
        dbContext.CprGroups.Add(new CprGroup { Id = 4, Name = "Sement" });
        dbContext.Groups.AddRange(new Group { Id = 1, Name = "Bygg" }, new Group { Id = 2, Name = "Energi" });
        dbContext.FollowUpFrequencies.Add(new FollowUpFrequency { Id = 3, Name = "Årlig", Frequency = 1, Interval = 12 });
        // Type 1 has a code and two results; type 2 has neither, which the nesting test relies on.
        dbContext.FollowUpTypes.AddRange(new FollowUpType { Id = 1, Name = "Kontroll", Code = "K" }, new FollowUpType { Id = 2, Name = "Revisjon" });
        dbContext.FollowUpResults.AddRange(
            new FollowUpResult { Id = 10, TypeId = 1, Name = "Godkjent" },
            new FollowUpResult { Id = 11, TypeId = 1, Name = "Avvik" });
        // The two scopes sit in disciplines 7 and 8, so the discipline filter has one match and
        // one miss.
        dbContext.Scopes.AddRange(
            new Scopes { Id = 1, Name = "Sveising", ApprovalDisciplineId = 7 },
            new Scopes { Id = 2, Name = "Lodding", ApprovalDisciplineId = 8 });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        return (dbContext, TestServiceProviderFactory.Create(dbContext));
    }

    [Fact]
    public async Task GetApprovalTypesAsync_ReturnsTheTypesWithTheirNumericIds()
    {
        var (_, services) = await SeedAsync();

        var result = await services.GetRequiredService<ILookupQuery>().GetApprovalTypesAsync(TestContext.Current.CancellationToken);

        // The expected ids 8 and 10 are the numeric values behind ApprovalTypeId.TechnicalApproval
        // and ApprovalTypeId.Cpr, so the query exposes plain numbers.
        result.Select(type => (type.Id, type.Code, type.Name, type.Description, type.DescriptionEnglish)).ShouldBe(
            [(8, "TG", "Teknisk godkjenning", null, null), (10, "CPR", "CPR", "Byggevareforordningen", "Construction products")],
            ignoreOrder: true);
    }

    [Fact]
    public async Task GetApprovalStatusesAsync_ReturnsTheStatuses()
    {
        var (_, services) = await SeedAsync();

        var result = await services.GetRequiredService<ILookupQuery>().GetApprovalStatusesAsync(TestContext.Current.CancellationToken);

        result.Select(status => (status.Id, status.Name)).ShouldBe([(1, "Aktiv"), (2, "Trukket")], ignoreOrder: true);
    }

    [Fact]
    public async Task GetCountriesAsync_ReturnsTheCountries()
    {
        var (_, services) = await SeedAsync();

        var result = await services.GetRequiredService<ILookupQuery>().GetCountriesAsync(TestContext.Current.CancellationToken);

        result.Select(country => (country.Id, country.Name, country.Code)).ShouldBe([(1, "Norge", "NO"), (2, "Sverige", "SE")], ignoreOrder: true);
    }

    [Fact]
    public async Task GetCprGroupsAsync_ReturnsTheCprGroups()
    {
        var (_, services) = await SeedAsync();

        var result = await services.GetRequiredService<ILookupQuery>().GetCprGroupsAsync(TestContext.Current.CancellationToken);

        result.Select(group => (group.Id, group.Name)).ShouldBe([(4, "Sement")]);
    }

    [Fact]
    public async Task GetGroupsAsync_ReturnsTheGroups()
    {
        var (_, services) = await SeedAsync();

        var result = await services.GetRequiredService<ILookupQuery>().GetGroupsAsync(TestContext.Current.CancellationToken);

        result.Select(group => (group.Id, group.Name)).ShouldBe([(1, "Bygg"), (2, "Energi")], ignoreOrder: true);
    }

    [Fact]
    public async Task GetFollowUpFrequenciesAsync_ReturnsTheFrequencies()
    {
        var (_, services) = await SeedAsync();

        var result = await services.GetRequiredService<ILookupQuery>().GetFollowUpFrequenciesAsync(TestContext.Current.CancellationToken);

        result.Select(frequency => (frequency.Id, frequency.Name, frequency.Frequency, frequency.Interval)).ShouldBe([(3, "Årlig", 1, 12)]);
    }

    [Fact]
    public async Task GetFollowUpResultsAsync_ReturnsTheResultsWithTheirTypeIds()
    {
        var (_, services) = await SeedAsync();

        var result = await services.GetRequiredService<ILookupQuery>().GetFollowUpResultsAsync(TestContext.Current.CancellationToken);

        // Type is null in each result, so the list carries the type id without loading the type
        // itself.
        result.Select(followUpResult => (followUpResult.Id, followUpResult.TypeId, followUpResult.Name, followUpResult.Type))
            .ShouldBe([(10, 1, "Godkjent", null), (11, 1, "Avvik", null)], ignoreOrder: true);
    }

    [Fact]
    public async Task GetFollowUpTypesAsync_NestsEachTypesResults()
    {
        var (_, services) = await SeedAsync();

        var result = await services.GetRequiredService<ILookupQuery>().GetFollowUpTypesAsync(TestContext.Current.CancellationToken);

        // Type 1's results are nested under it; type 2 must still appear, with an empty list.
        var control = result.Single(type => type.Id == 1);
        (control.Name, control.Code).ShouldBe(("Kontroll", "K"));
        control.FollowUpResults.Select(followUpResult => followUpResult.Name).ShouldBe(["Godkjent", "Avvik"], ignoreOrder: true);
        result.Single(type => type.Id == 2).FollowUpResults.ShouldBeEmpty();
    }

    [Fact]
    public async Task GetScopesAsync_ReturnsEveryScope_AndGetScopesForApprovalDisciplineAsyncOnlyThatDisciplines()
    {
        var (_, services) = await SeedAsync();
        var query = services.GetRequiredService<ILookupQuery>();

        var all = await query.GetScopesAsync(TestContext.Current.CancellationToken);
        // Discipline 8 owns only scope 2, so the filter drops scope 1.
        var forDiscipline = await query.GetScopesForApprovalDisciplineAsync(8, TestContext.Current.CancellationToken);

        all.Select(scope => (scope.Id, scope.Name, scope.ApprovalDisciplineId)).ShouldBe([(1, "Sveising", 7), (2, "Lodding", 8)], ignoreOrder: true);
        forDiscipline.Select(scope => scope.Id).ShouldBe([2]);
    }

    [Fact]
    public async Task Lists_AreCachedUntilTheScopeRepositoryChangesTheScopes_WhileTheFilteredScopesAreNot()
    {
        var (dbContext, services) = await SeedAsync();
        var query = services.GetRequiredService<ILookupQuery>();
        var cancellationToken = TestContext.Current.CancellationToken;
        // These two calls fill the cached lists before any change.
        await query.GetScopesAsync(cancellationToken);
        await query.GetGroupsAsync(cancellationToken);

        // Rows added straight to the context bypass the repository, so the cached groups and
        // scopes still count two. The filtered call already counts scopes 2 and 3, so it reads the
        // store.
        dbContext.Scopes.Add(new Scopes { Id = 3, Name = "Liming", ApprovalDisciplineId = 8 });
        dbContext.Groups.Add(new Group { Id = 3, Name = "Vann" });
        await dbContext.SaveChangesAsync(cancellationToken);

        (await query.GetGroupsAsync(cancellationToken)).Count.ShouldBe(2);
        (await query.GetScopesAsync(cancellationToken)).Count.ShouldBe(2);
        (await query.GetScopesForApprovalDisciplineAsync(8, cancellationToken)).Count.ShouldBe(2);

        // Creating a scope through the repository refreshes the cached list. The next read returns
        // all four names, including Liming, which was added directly earlier and stayed hidden
        // until now.
        await services.GetRequiredService<IScopeRepository>().CreateAsync(new ScopeCreateDto { Name = "Herding", ApprovalDisciplineId = 7 }, cancellationToken);

        (await query.GetScopesAsync(cancellationToken)).Select(scope => scope.Name).ShouldBe(["Sveising", "Lodding", "Liming", "Herding"], ignoreOrder: true);
    }
}
