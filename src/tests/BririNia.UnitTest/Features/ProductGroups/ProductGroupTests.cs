/*
 * Seeds four product groups, with one parent and child pair and one unused group, two approval
 * types and four approvals that each link to one group. It then clears the tracker and checks how
 * the groups behave. The checks cover the top-level tree, create, update and delete, the delete
 * blockers, per-type counts, the usage listing and the category summaries. Whenever a top-level
 * group is asked about, its child group's approvals count with it. Each test seeds its own context
 * and resolves services from a new provider.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.ProductGroups;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.ProductGroups;

public class ProductGroupTests
{
    private static CancellationToken Token => TestContext.Current.CancellationToken;

    // Groups: 1 Bygg (parent of 2 Vinduer), 3 El, 4 Ubrukt. Approvals: ENK 10 in Bygg, TG 11 and 12 in Vinduer, ENK 13 in El.
    private static async Task<CertContext> SeedAsync()
    {
        // Ids are set explicitly so that the tests can refer to groups 1 to 4 directly.
        var dbContext = TestCertContextFactory.Create();
        dbContext.ApprovalTypes.AddRange(
            new ApprovalType { Id = ApprovalTypeId.Enk, Name = "ENK", Code = "ENK", Description = "Enkeltsertifikat" },
            new ApprovalType { Id = ApprovalTypeId.Eta, Name = "TG", Code = "TG", Description = "Teknisk godkjenning" });
        dbContext.ApprovalStatus.Add(new ApprovalStatus { Id = 1, Name = "Gyldig" });
        dbContext.ProductGroups.AddRange(
            new ProductGroup { Id = 1, Name = "Bygg", EnName = "Building" },
            new ProductGroup { Id = 2, Name = "Vinduer", ParentId = 1, EnName = "Windows" },
            new ProductGroup { Id = 3, Name = "El" },
            new ProductGroup { Id = 4, Name = "Ubrukt" });
        (int Id, ApprovalTypeId Type, string Number, int GroupId)[] approvals =
            [(10, ApprovalTypeId.Enk, "100", 1), (11, ApprovalTypeId.Eta, "2", 2), (12, ApprovalTypeId.Eta, "1", 2), (13, ApprovalTypeId.Enk, "300", 3)];
        foreach (var (id, type, number, groupId) in approvals)
        {
            dbContext.ProductApprovals.Add(new ProductApproval { Id = id, ApprovalTypeId = type, Number = number, Name = $"Godkjenning {id}", ApprovalStatusId = 1 });
            dbContext.ProductApprovalProductGroups.Add(new ProductApprovalProductGroup { ProductApprovalId = id, ProductGroupId = groupId });
        }

        await dbContext.SaveChangesAsync(Token);
        // Clearing the tracker makes every query and update below work on freshly loaded entities
        // rather than on the seeded instances.
        dbContext.ChangeTracker.Clear();
        return dbContext;
    }

    private static T Resolve<T>(CertContext dbContext) where T : notnull =>
        TestServiceProviderFactory.Create(dbContext).GetRequiredService<T>();

    [Fact]
    public async Task GetProductGroups_ReturnsTopLevelGroupsWithTheirChildren()
    {
        var groups = await Resolve<IProductGroupQuery>(await SeedAsync()).GetProductGroupsAsync(Token);

        // Vinduer is not a top-level group: it appears only as a child of Bygg. A group without
        // children gets an empty Children list, not null.
        groups.Select(group => group.Name).ShouldBe(["Bygg", "El", "Ubrukt"]);
        groups[0].EnName.ShouldBe("Building");
        groups[0].Children!.Select(child => (child.Id, child.Name, child.ParentId, child.EnName)).ShouldBe([(2, "Vinduer", (int?)1, "Windows")]);
        groups[1].Children.ShouldBeEmpty();
    }

    [Fact]
    public async Task CreateUpdateDelete_SavesTheGroup()
    {
        var dbContext = await SeedAsync();
        var repository = Resolve<IProductGroupRepository>(dbContext);

        var created = await repository.CreateAsync(new ProductGroupCreateUpdateDto { Name = "Dører", ParentId = 1, EnName = "Doors" }, Token);
        // The seeded ids run from 1 to 4, so the new group must get a generated id above them.
        created.Id.ShouldBeGreaterThan(4);
        (await repository.GetParentIdsByIdAsync(Token))[created.Id].ShouldBe(1);

        var group = (await repository.GetAsync(created.Id, Token)).ShouldNotBeNull();
        // This dto has no ParentId, and the group's stored ParentId becomes null. UpdateAsync
        // therefore overwrites the parent instead of keeping the old one.
        var updated = await repository.UpdateAsync(group, new ProductGroupCreateUpdateDto { Name = "Porter", EnName = "Gates" }, Token);
        updated.ShouldNotBeNull().Name.ShouldBe("Porter");
        dbContext.ProductGroups.Single(value => value.Id == created.Id).ParentId.ShouldBeNull();

        await repository.DeleteAsync(group, Token);
        (await repository.GetAsync(created.Id, Token)).ShouldBeNull();
        (await repository.GetParentIdsByIdAsync(Token)).ShouldBe(new Dictionary<int, int?> { [1] = null, [2] = 1, [3] = null, [4] = null });
    }

    [Theory]
    [InlineData(1, true, true)]
    [InlineData(2, true, false)]
    [InlineData(4, false, false)]
    public async Task DeleteBlockers_TellLinkedApprovalsAndChildren(int groupId, bool linked, bool hasChildren)
    {
        var repository = Resolve<IProductGroupRepository>(await SeedAsync());

        (await repository.IsLinkedToProductApprovalAsync(groupId, Token)).ShouldBe(linked);
        (await repository.HasChildrenAsync(groupId, Token)).ShouldBe(hasChildren);
    }

    [Theory]
    [InlineData(1, 3, "ENK:1,TG:2")]
    [InlineData(2, 2, "TG:2")]
    [InlineData(4, 0, "")]
    public async Task GetProductApprovalProductGroups_CountsApprovalsByTypeWithChildGroupsOfATopLevelGroup(int groupId, int total, string counts)
    {
        var result = await Resolve<IProductGroupApprovalUsageQuery>(await SeedAsync()).GetProductApprovalProductGroupsAsync(groupId, Token);

        result.ShouldNotBeNull().ProductGroupId.ShouldBe(groupId);
        result.TotalProductApprovals.ShouldBe(total);
        string.Join(",", result.ApprovalTypeCounts.Select(count => $"{count.ApprovalType}:{count.Count}")).ShouldBe(counts);
    }

    [Fact]
    public async Task GetProductGroupApprovalUsages_ListsTheApprovalsOfTheGroupAndItsChildren()
    {
        var query = Resolve<IProductGroupApprovalUsageQuery>(await SeedAsync());

        // The child's approvals are listed under the child's own name. TG 1 (approval 12) comes
        // before TG 2 (approval 11), so the rows follow group and then code, not id.
        var usages = await query.GetProductGroupApprovalUsagesAsync(1, Token);

        usages.Select(usage => (usage.ProductGroupName, usage.ApprovalCode, usage.ApprovalTypeId, usage.ApprovalStatusName))
            .ShouldBe([("Bygg", "ENK 100", ApprovalTypeId.Enk, "Gyldig"), ("Vinduer", "TG 1", ApprovalTypeId.Eta, "Gyldig"), ("Vinduer", "TG 2", ApprovalTypeId.Eta, "Gyldig")]);
        (await query.GetProductGroupApprovalUsagesAsync(99, Token)).ShouldBeNull();
        (await query.GetProductApprovalProductGroupsAsync(99, Token)).ShouldBeNull();
    }

    [Fact]
    public async Task GetProductGroupsCategorySummary_SumsEachRequestedGroupWithTheChildrenOfATopLevelGroup()
    {
        // Id 99 is dropped. Vinduer is summed on its own and again inside Bygg. The order of the
        // summaries is not asserted, because the strings are sorted before the comparison.
        var summaries = await Resolve<IProductGroupCategorySummaryQuery>(await SeedAsync()).GetProductGroupsCategorySummaryAsync([1, 2, 3, 99], Token);

        summaries.Select(summary => $"{summary.ProductGroupName}={summary.Total}:{string.Join(",", summary.CategoryCounts.Select(count => $"{count.Category}{count.Count}"))}")
            .OrderBy(value => value)
            .ShouldBe(["Bygg=3:ENK1,TG2", "El=1:ENK1", "Vinduer=2:TG2"]);
    }
}
