/*
 * Checks the approval discipline query and repository against a small seeded context. SeedAsync
 * adds three disciplines, three standards, one scope and two person approvals with fixed ids, then
 * clears the change tracker so reads go back to the store. Resolve builds a new service provider
 * over that context for each service. The tests cover listing disciplines with their standards and
 * scopes, a full create, update and delete round trip, and the association counts reported for
 * disciplines and standards.
 */
using BririNia.Application.Features.ApprovalDisciplines;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.ApprovalDisciplines;

public class ApprovalDisciplineTests
{
    /// <summary>
    /// The xUnit test cancellation token, shared by every call.
    /// </summary>
    private static CancellationToken Token => TestContext.Current.CancellationToken;

    // Disciplines: 1 Sveis (standards 1 and 2, scope 1), 2 Rør (standard 3), 3 Tom. Two person approvals on standard 1.
    private static async Task<CertContext> SeedAsync()
    {
        // Seeded ids are fixed, so the theories below can address disciplines and standards by
        // number.
        var dbContext = TestCertContextFactory.Create();
        dbContext.ApprovalDisciplines.AddRange(
            new ApprovalDiscipline { Id = 1, Name = "Sveis", EnName = "Welding", MinApprovalNumber = 100, MaxApprovalNumber = 199 },
            new ApprovalDiscipline { Id = 2, Name = "Rør" },
            new ApprovalDiscipline { Id = 3, Name = "Tom" });
        dbContext.ApprovalStandards.AddRange(
            new ApprovalStandard { Id = 1, Name = "EN 9606-1", ApprovalDisciplineId = 1 },
            new ApprovalStandard { Id = 2, Name = "EN 9606-2", ApprovalDisciplineId = 1 },
            new ApprovalStandard { Id = 3, Name = "EN 806", ApprovalDisciplineId = 2 });
        dbContext.Scopes.Add(new Scopes { Id = 1, Name = "Stål", ApprovalDisciplineId = 1 });
        // Both person approvals use standard 1 and no other, which fixes the approval counts in
        // the standard-association theory.
        dbContext.PersonApprovals.AddRange(
            new PersonApproval { Id = 20, Number = "101", Name = "Sveiser", StandardId = 1 },
            new PersonApproval { Id = 21, Number = "102", Name = "Sveiser", StandardId = 1 });
        await dbContext.SaveChangesAsync(Token);
        dbContext.ChangeTracker.Clear();
        return dbContext;
    }

    private static T Resolve<T>(CertContext dbContext) where T : notnull =>
        TestServiceProviderFactory.Create(dbContext).GetRequiredService<T>();

    [Fact]
    public async Task GetApprovalDisciplines_ReturnsEachDisciplineWithItsStandardsAndScopes()
    {
        var query = Resolve<IApprovalDisciplineQuery>(await SeedAsync());

        // Both listing methods are expected to give the same result: disciplines in seeded order,
        // each with its standards and scopes. Tom has neither, which yields "Tom::".
        foreach (var disciplines in new[] { await query.GetApprovalDisciplinesAsync(Token), await query.GetApprovalDisciplinesWithApprovalStandardsAsync(Token) })
        {
            disciplines.Select(discipline => $"{discipline.Name}:{string.Join(",", discipline.ApprovalStandards.Select(standard => standard.Name))}:{string.Join(",", discipline.Scopes.Select(scope => scope.Name))}")
                .ShouldBe(["Sveis:EN 9606-1,EN 9606-2:Stål", "Rør:EN 806:", "Tom::"]);
            (disciplines[0].EnName, disciplines[0].MinApprovalNumber, disciplines[0].MaxApprovalNumber).ShouldBe(("Welding", (int?)100, (int?)199));
        }

        (await query.GetApprovalStandardsAsync(Token)).Select(standard => (standard.Name, standard.ApprovalDisciplineId))
            .ShouldBe([("EN 9606-1", (int?)1), ("EN 9606-2", (int?)1), ("EN 806", (int?)2)]);
    }

    [Fact]
    public async Task CreateUpdateDelete_SavesDisciplinesAndStandards()
    {
        var repository = Resolve<IApprovalDisciplineRepository>(await SeedAsync());

        // Only MinApprovalNumber is set at creation; the update below sets only MaxApprovalNumber.
        var discipline = await repository.CreateApprovalDisciplineAsync(new ApprovalDisciplineCreateUpdateDto { Name = "Betong", MinApprovalNumber = 500 }, Token);
        var standard = await repository.CreateApprovalStandardAsync(new ApprovalStandardCreateUpdateDto { Name = "NS 3420", ApprovalDisciplineId = discipline.Id }, Token);
        standard.ApprovalDisciplineId.ShouldBe(discipline.Id);

        // The update DTO leaves MinApprovalNumber unset, and the expected Min of null shows that
        // the update replaces every field instead of merging.
        var updated = await repository.UpdateApprovalDisciplineAsync(
            (await repository.GetApprovalDisciplineAsync(discipline.Id, Token)).ShouldNotBeNull(),
            new ApprovalDisciplineCreateUpdateDto { Name = "Betongarbeid", Description = "Støp", MaxApprovalNumber = 599 },
            Token);
        (updated.Name, updated.Description, updated.MinApprovalNumber, updated.MaxApprovalNumber).ShouldBe(("Betongarbeid", "Støp", (int?)null, (int?)599));
        // The discipline keeps the standard created for it across the update.
        updated.ApprovalStandards.Single().Name.ShouldBe("NS 3420");

        var standardEntity = (await repository.GetApprovalStandardAsync(standard.Id, Token)).ShouldNotBeNull();
        (await repository.UpdateApprovalStandardAsync(standardEntity, new ApprovalStandardCreateUpdateDto { Name = "NS 3420-L", ApprovalDisciplineId = 2 }, Token))
            .ApprovalDisciplineId.ShouldBe(2);

        // The standard is deleted before its discipline. Afterwards both lookups are expected to
        // return null.
        await repository.DeleteApprovalStandardAsync(standardEntity, Token);
        await repository.DeleteApprovalDisciplineAsync((await repository.GetApprovalDisciplineAsync(discipline.Id, Token))!, Token);
        (await repository.GetApprovalStandardAsync(standard.Id, Token)).ShouldBeNull();
        (await repository.GetApprovalDisciplineAsync(discipline.Id, Token)).ShouldBeNull();
    }

    /// <summary>
    /// Discipline 1 has two standards and one scope, discipline 2 one standard, discipline 3
    /// nothing. AssociatedApprovalsCount is expected to be 0 in every case, even for discipline 1,
    /// whose standard 1 carries two person approvals.
    /// </summary>
    [Theory]
    [InlineData(1, 2, 1)]
    [InlineData(2, 1, 0)]
    [InlineData(3, 0, 0)]
    public async Task GetApprovalDisciplineAssociations_CountsStandardsAndScopes(int disciplineId, int standards, int scopes)
    {
        var associations = await Resolve<IApprovalDisciplineRepository>(await SeedAsync()).GetApprovalDisciplineAssociationsAsync(disciplineId, Token);

        (associations.AssociatedStandardsCount, associations.AssociatedScopesCount, associations.AssociatedApprovalsCount).ShouldBe((standards, scopes, 0));
    }

    /// <summary>
    /// Standard 1 has both person approvals and shares discipline 1's scope. Standard 2 has no
    /// approvals but the same scope. Standard 3 belongs to discipline 2, which has no scopes.
    /// </summary>
    [Theory]
    [InlineData(1, 2, 1)]
    [InlineData(2, 0, 1)]
    [InlineData(3, 0, 0)]
    public async Task GetApprovalStandardAssociations_CountsPersonApprovalsOnTheStandardAndScopesOfItsDiscipline(int standardId, int approvals, int scopes)
    {
        var associations = await Resolve<IApprovalDisciplineRepository>(await SeedAsync()).GetApprovalStandardAssociationsAsync(standardId, Token);

        (associations.AssociatedApprovalsCount, associations.AssociatedScopesCount).ShouldBe((approvals, scopes));
        // Standard associations never report a standards count.
        associations.AssociatedStandardsCount.ShouldBe(0);
    }
}
