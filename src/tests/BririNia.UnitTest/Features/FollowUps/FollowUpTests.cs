/*
 * Runs the follow-up application services against one seeded context and checks what they read and
 * write. SeedAsync fills the context with approvals, products, manufacturers, follow-up types and
 * results, then clears the change tracker. Resolve builds a service provider over that same
 * context, so each service sees the seeded rows and any rows a test adds first. Query tests
 * compare the returned state field by field. Repository tests save through the service and read
 * the rows back with AsNoTracking, so the assertions see stored values rather than tracked
 * instances.
 */
using BririNia.Application.Features.FollowUps;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.FollowUps;

public class FollowUpTests
{
    private static CancellationToken Token => TestContext.Current.CancellationToken;

    // Employee 30 manages project 40, employee 31 manages none. Approval 10 (project 40, valid) has products 50 (made by
    // companies 60 and 61) and 51; approval 11 is on project 40 but not valid; approval 12 has no control project.
    // Follow-up types 1, 2, 3 and 5 with a default (empty-named) result 100, 101 and 103 for types 1, 2 and 3.
    private static async Task<CertContext> SeedAsync(bool sqlite = false)
    {
        // Tests that pass sqlite: true run on the SQLite-backed context from the factory; the
        // others use the factory's default context.
        var dbContext = sqlite ? TestCertContextFactory.CreateSqlite() : TestCertContextFactory.Create();
        dbContext.ApprovalTypes.Add(new ApprovalType { Id = ApprovalTypeId.TechnicalApproval, Code = "TG" });
        dbContext.ApprovalStatus.AddRange(new ApprovalStatus { Id = 1, Name = "Gyldig" }, new ApprovalStatus { Id = 2, Name = "Trukket" });
        dbContext.FollowUpFrequencies.AddRange(
            new FollowUpFrequency { Id = 1, Name = "Årlig", Frequency = 1, Interval = 12 },
            new FollowUpFrequency { Id = 2, Name = "Halvårlig", Frequency = 2, Interval = 6 });
        dbContext.Employees.AddRange(
            new Employee { Id = 30, FirstName = "Kari", LastName = "Nord", UserName = "kari" },
            new Employee { Id = 31, FirstName = "Per", LastName = "Sør", UserName = "per" });
        dbContext.Projects.Add(new Project { Id = 40, Number = "P-40", ProjectManagerId = 30 });
        dbContext.Companies.AddRange(new Company { Id = 60, Name = "Produsent A" }, new Company { Id = 61, Name = "Produsent B" });
        (int Id, int? ProjectId, int StatusId)[] approvals = [(10, 40, 1), (11, 40, 2), (12, null, 1)];
        foreach (var (id, projectId, statusId) in approvals)
        {
            dbContext.ProductApprovals.Add(new ProductApproval
            {
                Id = id, Number = $"{id}", Name = $"Godkjenning {id}", ApprovalTypeId = ApprovalTypeId.TechnicalApproval, ApprovalStatusId = statusId,
                ControlProjectId = projectId, InspectionFrequencyId = 1, ControlFrequencyId = 2,
                IssuedDate = new DateTime(2024, 3, 1), CertificateExpirationDate = new DateTime(2029, 3, 1),
            });
        }

        dbContext.Products.AddRange(
            new Product { Id = 50, Name = "Vindu", ProductApprovalId = 10 },
            new Product { Id = 51, Name = "Dør", ProductApprovalId = 10 },
            new Product { Id = 52, Name = "Port", ProductApprovalId = 11 });
        dbContext.ProductCompanies.AddRange(new ProductCompany { ProductId = 50, CompanyId = 60 }, new ProductCompany { ProductId = 50, CompanyId = 61 });
        dbContext.FollowUpTypes.AddRange(
            new FollowUpType { Id = 1, Name = "Inspeksjon" }, new FollowUpType { Id = 2, Name = "Kontroll" },
            new FollowUpType { Id = 3, Name = "Revisjon" }, new FollowUpType { Id = 5, Name = "Prøving" });
        dbContext.FollowUpResults.AddRange(
            new FollowUpResult { Id = 100, TypeId = 1, Name = "" }, new FollowUpResult { Id = 101, TypeId = 2, Name = "" },
            new FollowUpResult { Id = 102, TypeId = 1, Name = "Godkjent" }, new FollowUpResult { Id = 103, TypeId = 3, Name = "" });
        await dbContext.SaveChangesAsync(Token);
        // Clearing the tracker makes later queries materialize entities from the store. Without it
        // they could get back the seeding instances, with navigations already filled in.
        dbContext.ChangeTracker.Clear();
        return dbContext;
    }

    /// <summary>
    /// Each call builds a fresh provider over the given context, so services resolved in one test
    /// all work on the same seeded data.
    /// </summary>
    private static T Resolve<T>(CertContext dbContext) where T : notnull =>
        TestServiceProviderFactory.Create(dbContext).GetRequiredService<T>();

    /// <summary>
    /// The Id stays at its default until a save assigns it; the mutation test reads Id after saving
    /// to find the row again.
    /// </summary>
    private static FollowUp NewFollowUp(int productId, int typeId, DateTime planned) =>
        new() { ProductId = productId, TypeId = typeId, PlannedDate = planned };

    [Fact]
    public async Task GetCreateAllState_ReturnsTheValidApprovalsTheProjectManagerControlsWithFrequenciesProductsAndDefaultResults()
    {
        await using var dbContext = await SeedAsync(sqlite: true);

        // Employee 30 manages project 40, so only approvals on that project count. Approval 11
        // drops out for status 2 and approval 12 for having no project, which leaves approval 10.
        var state = await Resolve<IFollowUpScheduleQuery>(dbContext).GetCreateAllStateAsync(30, 2026, Token);

        state.ProjectManagerExists.ShouldBeTrue();
        // Frequency ids resolve through the seeded frequency rows: inspection id 1 gives Frequency
        // 1 and Interval 12, and control id 2 gives Frequency 2 and Interval 6.
        var approval = state.Approvals.ShouldHaveSingleItem();
        (approval.ApprovalId, approval.ProjectId, approval.IssuedDate, approval.CertificateExpirationDate).ShouldBe((10, (int?)40, (DateTime?)new DateTime(2024, 3, 1), (DateTime?)new DateTime(2029, 3, 1)));
        (approval.InspectionFrequencyId, approval.InspectionFrequency, approval.InspectionInterval).ShouldBe((1, 1, 12));
        (approval.ControlFrequencyId, approval.ControlFrequency, approval.ControlInterval).ShouldBe((2, 2, 6));
        // Products and manufacturer ids are sorted so the check does not depend on query order.
        // Product 51 has no manufacturers, so string.Join yields an empty tail and the entry reads
        // "51:".
        approval.Products.OrderBy(product => product.ProductId).Select(product => $"{product.ProductId}:{string.Join(",", product.ManufacturerIds.Order())}")
            .ShouldBe(["50:60,61", "51:"]);
        // Only types 1 and 2 appear, mapped to the empty-named results 100 and 101. Type 1's named
        // result 102 is not picked, and type 3's default 103 is absent from this state.
        state.DefaultResultIds.ShouldBe(new Dictionary<int, int?> { [1] = 100, [2] = 101 });
    }

    [Theory]
    [InlineData(31)]
    [InlineData(99)]
    public async Task GetCreateAllState_EmployeeWhoManagesNoProject_IsNoProjectManagerAndHasNoApprovals(int employeeId)
    {
        // Employee 31 exists but manages no project, and 99 does not exist at all. Both give the
        // same answer, so the flag turns on managing a project, not on the employee row.
        var state = await Resolve<IFollowUpScheduleQuery>(await SeedAsync()).GetCreateAllStateAsync(employeeId, 2026, Token);

        state.ProjectManagerExists.ShouldBeFalse();
        state.Approvals.ShouldBeEmpty();
    }

    /// <summary>
    /// Each row gives product, type, manufacturer, officer and result ids, then the checks expected
    /// to pass and the expected default result. A null manufacturer, officer or result passes its
    /// checks, as row two shows. Row three fails only the link, since company 60 makes product 50,
    /// not 51. Row four fails the result because 102 belongs to type 1. Type 5 exists but has no
    /// default, and unknown type 9 fails both type and result.
    /// </summary>
    [Theory]
    [InlineData(50, 1, 60, 30, 102, "product,manufacturer,linked,type,officer,result", 100)]
    [InlineData(50, 1, null, null, null, "product,manufacturer,linked,type,officer,result", 100)]
    [InlineData(51, 1, 60, 30, null, "product,manufacturer,type,officer,result", 100)]
    [InlineData(50, 2, 99, 99, 102, "product,type", 101)]
    [InlineData(99, 5, null, null, null, "manufacturer,linked,type,officer,result", null)]
    [InlineData(50, 9, null, null, 100, "product,manufacturer,linked,officer", null)]
    public async Task GetReferenceState_ChecksEachReferenceOfAFollowUp(int productId, int typeId, int? manufacturerId, int? officerId, int? resultId, string valid, int? defaultResultId)
    {
        var state = await Resolve<IFollowUpReferenceQuery>(await SeedAsync())
            .GetReferenceStateAsync(new FollowUpReferenceRequest(productId, typeId, manufacturerId, officerId, resultId), Token);

        // Each flag is paired with a name in a fixed order, so one joined string of the passing
        // names compares all six flags at once and shows which one differs.
        var checks = new[]
        {
            ("product", state.ProductExists), ("manufacturer", state.ManufacturerExists), ("linked", state.ManufacturerBelongsToProduct),
            ("type", state.TypeExists), ("officer", state.OfficerExists), ("result", state.ResultMatchesType),
        };
        string.Join(",", checks.Where(check => check.Item2).Select(check => check.Item1)).ShouldBe(valid);
        state.DefaultResultId.ShouldBe(defaultResultId);
    }

    [Fact]
    public async Task MutationRepository_CreatesUpdatesAndDeletesAFollowUp()
    {
        await using var dbContext = await SeedAsync(sqlite: true);
        var repository = Resolve<IFollowUpMutationRepository>(dbContext);

        var followUp = NewFollowUp(50, 1, new DateTime(2026, 5, 1));
        repository.Add(followUp);
        await repository.SaveChangesAsync(Token);

        // The first save assigned the Id. The loaded entity is then edited without any update
        // call, so the second save only persists the change if the repository returns a tracked
        // instance.
        var loaded = (await repository.GetForUpdateAsync(followUp.Id, Token)).ShouldNotBeNull();
        loaded.Done = true;
        loaded.ResultId = 102;
        await repository.SaveChangesAsync(Token);
        (await dbContext.FollowUps.AsNoTracking().SingleAsync(Token)).ShouldSatisfyAllConditions(saved => saved.Done.ShouldBeTrue(), saved => saved.ResultId.ShouldBe(102));

        // Removing the same loaded instance and saving must leave nothing for GetForUpdateAsync to
        // find.
        repository.Remove(loaded);
        await repository.SaveChangesAsync(Token);
        (await repository.GetForUpdateAsync(followUp.Id, Token)).ShouldBeNull();
    }

    [Fact]
    public async Task BulkCreation_SavesTheFollowUpsOfSeveralApprovals()
    {
        await using var dbContext = await SeedAsync(sqlite: true);
        var repository = Resolve<IFollowUpBulkCreationRepository>(dbContext);

        // Products 50 and 51 belong to approval 10 and product 52 to approval 11. One save thus
        // covers two approvals, and the stored rows map back to 10, 10 and 11.
        repository.AddRange([NewFollowUp(50, 1, new DateTime(2026, 3, 1)), NewFollowUp(51, 2, new DateTime(2026, 9, 1)), NewFollowUp(52, 1, new DateTime(2026, 3, 1))]);
        await repository.SaveChangesAsync(Token);

        (await dbContext.FollowUps.AsNoTracking().Select(followUp => followUp.Product.ProductApprovalId).ToListAsync(Token)).Order().ShouldBe([10, 10, 11]);
    }

    [Fact]
    public async Task BulkUpdateRepository_LoadsTheRequestedFollowUpsAndSavesTheirChanges()
    {
        await using var dbContext = await SeedAsync(sqlite: true);
        dbContext.FollowUps.AddRange(NewFollowUp(50, 1, new DateTime(2026, 3, 1)), NewFollowUp(51, 1, new DateTime(2026, 3, 1)), NewFollowUp(52, 1, new DateTime(2026, 3, 1)));
        await dbContext.SaveChangesAsync(Token);
        // Takes the follow-ups of products 50 and 52 and skips 51, so only requested rows should
        // be loaded and changed. The tracker is cleared so the repository has to load them itself.
        var ids = await dbContext.FollowUps.Where(followUp => followUp.ProductId != 51).Select(followUp => followUp.Id).ToListAsync(Token);
        dbContext.ChangeTracker.Clear();
        var repository = Resolve<IFollowUpBulkUpdateRepository>(dbContext);

        var followUps = await repository.GetForUpdateAsync(ids, Token);
        foreach (var followUp in followUps)
        {
            followUp.OfficerId = 31;
        }

        await repository.SaveChangesAsync(Token);

        // Ordered by product 50, 51, 52, the officers read 31, null, 31, so the unrequested
        // follow-up of product 51 is left untouched.
        followUps.Select(followUp => followUp.ProductId).Order().ShouldBe([50, 52]);
        (await dbContext.FollowUps.AsNoTracking().OrderBy(followUp => followUp.ProductId).Select(followUp => followUp.OfficerId).ToListAsync(Token)).ShouldBe([31, null, 31]);
    }

    /// <summary>
    /// Having no officer counts as valid, a seeded employee exists, and an unknown id does not.
    /// </summary>
    [Theory]
    [InlineData(null, true)]
    [InlineData(30, true)]
    [InlineData(99, false)]
    public async Task BulkUpdateQuery_OfficerExists_NoOfficerOrAKnownEmployee(int? officerId, bool exists)
    {
        (await Resolve<IFollowUpBulkUpdateQuery>(await SeedAsync()).OfficerExistsAsync(officerId, Token)).ShouldBe(exists);
    }

    [Fact]
    public async Task BulkUpdateQuery_GetReferences_GivesTheResultsTypeOrElseEachTypesDefaultResult()
    {
        var query = Resolve<IFollowUpBulkUpdateQuery>(await SeedAsync());

        // Result 102 belongs to type 1, so its type is reported and no fallbacks are looked up.
        // Without a result, types 1, 3 and 5 map to their default results. Type 5 has none, so it
        // is left out of the dictionary rather than mapped to null.
        var withResult = await query.GetReferencesAsync([1, 2], 102, Token);
        var withoutResult = await query.GetReferencesAsync([1, 3, 5], null, Token);

        (withResult.ResultTypeId, withResult.FallbackResultIds.Count).ShouldBe((1, 0));
        withoutResult.ResultTypeId.ShouldBeNull();
        withoutResult.FallbackResultIds.ShouldBe(new Dictionary<int, int?> { [1] = 100, [3] = 103 });
    }
}
