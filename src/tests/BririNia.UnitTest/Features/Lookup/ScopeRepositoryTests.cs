/*
 * Checks the scope repository against a test database context. Creating a scope must return it
 * with a generated id and store the same values. Deleting must report Deleted, Conflict or
 * NotFound, depending on whether the scope exists and whether a person approval scope row refers
 * to it.
 */
using BririNia.Application.Features.Lookup;
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Lookup;

public class ScopeRepositoryTests
{
    [Fact]
    public async Task CreateAsync_SavesTheScopeAndReturnsIt()
    {
        var dbContext = TestCertContextFactory.Create();
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IScopeRepository>();

        var created = await repository.CreateAsync(new ScopeCreateDto { Name = "Sveising", ApprovalDisciplineId = 7 }, TestContext.Current.CancellationToken);

        created.Id.ShouldBeGreaterThan(0);
        (created.Name, created.ApprovalDisciplineId).ShouldBe(("Sveising", 7));
        // AsNoTracking reads the row back from the store instead of returning the tracked
        // instance, and SingleAsync also proves that exactly one scope was written.
        var saved = await dbContext.Scopes.AsNoTracking().SingleAsync(TestContext.Current.CancellationToken);
        (saved.Id, saved.Name, saved.ApprovalDisciplineId).ShouldBe((created.Id, "Sveising", 7));
    }

    /// <summary>
    /// Cases: unused scope 1 is deleted; scope 1 referenced by approval 5 gives Conflict and stays;
    /// id 99 gives NotFound and leaves scope 1 in place.
    /// </summary>
    [Theory]
    [InlineData(1, false, ScopeDeleteOutcome.Deleted, false)]
    [InlineData(1, true, ScopeDeleteOutcome.Conflict, true)]
    [InlineData(99, false, ScopeDeleteOutcome.NotFound, true)]
    public async Task DeleteAsync_DeletesAScopeNoPersonApprovalUses(int scopeId, bool usedByPersonApproval, ScopeDeleteOutcome expected, bool scopeRemains)
    {
        var dbContext = TestCertContextFactory.Create();
        dbContext.Scopes.Add(new Scopes { Id = 1, Name = "Sveising", ApprovalDisciplineId = 7 });
        if (usedByPersonApproval)
        {
            dbContext.PersonApprovalScopes.Add(new PersonApprovalScope { PersonApprovalId = 5, ScopeId = 1 });
        }

        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IScopeRepository>();

        var outcome = await repository.DeleteAsync(scopeId, TestContext.Current.CancellationToken);

        outcome.ShouldBe(expected);
        (await dbContext.Scopes.AnyAsync(TestContext.Current.CancellationToken)).ShouldBe(scopeRemains);
    }
}
