/*
 * Exercises the product-standard repository and queries against a fresh context per test. The
 * first test creates, renames, lists and fetches standards, then links one standard to an approval
 * and reads that link back through the by-standard query. The second test checks the name-clash
 * checks, the in-use check, the missing-id cases and deletion of an unused standard. Links are
 * added straight through the context rather than through a service.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.ProductApprovals;

public class ProductStandardTests
{
    [Fact]
    public async Task ProductStandards_CreateUpdateListAndApprovalsByStandard()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approvals = await ApprovalTestData.SeedApprovalsAsync(dbContext, "20001", "20002");
        var services = TestServiceProviderFactory.Create(dbContext);
        var repository = services.GetRequiredService<IProductStandardRepository>();
        var query = services.GetRequiredService<IProductStandardQuery>();

        var created = await repository.CreateAsync("NS 3420", token);
        var other = await repository.CreateAsync("EN 14351", token);
        // The standard is loaded with GetAsync and that entity is passed to UpdateAsync. The
        // rename must keep the same Id.
        var updated = await repository.UpdateAsync((await repository.GetAsync(created.Id, token))!, "NS 3420-1", token);
        // Only the second approval is linked, and only to the renamed standard. The by-standard
        // query below must therefore return exactly this one pair.
        dbContext.ProductApprovalProductStandards.Add(new ProductApprovalProductStandard { ProductApprovalId = approvals[1].Id, ProductStandardId = created.Id });
        await dbContext.SaveChangesAsync(token);

        (updated.Id, updated.Name).ShouldBe((created.Id, "NS 3420-1"));
        (await query.GetProductStandardsAsync(token)).Select(s => s.Name).Order().ShouldBe(["EN 14351", "NS 3420-1"]);
        (await query.GetProductStandardAsync(other.Id, token))!.Name.ShouldBe("EN 14351");
        (await query.GetProductStandardAsync(999, token)).ShouldBeNull();
        var byStandard = await services.GetRequiredService<IProductApprovalsByStandardQuery>().GetProductApprovalsByStandardAsync(created.Id, token);
        byStandard.Select(link => (link.ProductApprovalId, link.ProductStandardId)).ShouldBe([(approvals[1].Id, created.Id)]);
    }

    [Fact]
    public async Task ProductStandards_NameChecksUseAndDelete()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approvals = await ApprovalTestData.SeedApprovalsAsync(dbContext, "20001");
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IProductStandardRepository>();
        // One standard gets a link below and the other does not, so IsInUseAsync can be checked
        // both ways.
        var used = await repository.CreateAsync("NS 3420", token);
        var unused = await repository.CreateAsync("EN 14351", token);
        dbContext.ProductApprovalProductStandards.Add(new ProductApprovalProductStandard { ProductApprovalId = approvals[0].Id, ProductStandardId = used.Id });
        await dbContext.SaveChangesAsync(token);

        (await repository.NameExistsAsync("NS 3420", token)).ShouldBeTrue();
        (await repository.NameExistsAsync("NS 9999", token)).ShouldBeFalse();
        (await repository.NameExistsForOtherIdAsync("NS 3420", used.Id, token)).ShouldBeFalse();
        (await repository.NameExistsForOtherIdAsync("NS 3420", unused.Id, token)).ShouldBeTrue();
        (await repository.IsInUseAsync(used.Id, token)).ShouldBeTrue();
        (await repository.IsInUseAsync(unused.Id, token)).ShouldBeFalse();
        (await repository.GetAsync(999, token)).ShouldBeNull();

        // Only the unused standard is deleted, so no approval link is left pointing at a removed
        // row.
        await repository.DeleteAsync((await repository.GetAsync(unused.Id, token))!, token);

        // The check reads the context directly rather than through the repository, to confirm that
        // the delete reached the store.
        dbContext.ProductStandards.Select(s => s.Name).ShouldBe(["NS 3420"]);
    }
}
