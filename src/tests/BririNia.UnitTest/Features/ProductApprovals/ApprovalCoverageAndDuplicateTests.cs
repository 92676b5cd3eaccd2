/*
 * Tests the coverage and duplicate repositories together with their queries, each on a context
 * seeded with approvals 20001, 20002 and 20003 through ApprovalTestData. It covers create, update,
 * list and delete, moving a duplicate group to a new main approval, and unknown ids.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.ProductApprovals;

public class ApprovalCoverageAndDuplicateTests
{
    [Fact]
    public async Task Coverage_CreateUpdateListAndDelete_ReturnsBothApprovalsNumbersAndNames()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approvals = await ApprovalTestData.SeedApprovalsAsync(dbContext, "20001", "20002", "20003");
        var services = TestServiceProviderFactory.Create(dbContext);
        var repository = services.GetRequiredService<IApprovalCoverageRepository>();
        var query = services.GetRequiredService<IApprovalCoverageQuery>();

        // The user name passed to CreateAsync comes back as CreatedBy. The returned record carries
        // numbers and names resolved from the linked approvals.
        var created = await repository.CreateAsync(
            new ApprovalCoverageCreateDto { CoveringApprovalId = approvals[0].Id, CoveredCertificateId = approvals[1].Id, Comment = "Dekker", IsActive = true },
            "kari",
            token);
        // The update changes only the comment and active flag. GetCoveragesAsync is expected to
        // return the coverage for both the covering and the covered approval, and nothing for
        // 20003.
        var updated = await repository.UpdateAsync(new ApprovalCoverageUpdateDto { Id = created.Id, Comment = "Dekker ikke", IsActive = false }, token);

        (created.CoveringApprovalNumber, created.CoveredCertificateName, created.CreatedBy, created.IsActive).ShouldBe(("20001", "Produkt 20002", "kari", true));
        (updated!.Comment, updated.IsActive, updated.CoveringApprovalName).ShouldBe(("Dekker ikke", false, "Produkt 20001"));
        (await query.GetCoveragesAsync(approvals[0].Id, token)).Single().CoveredCertificateNumber.ShouldBe("20002");
        (await query.GetCoveragesAsync(approvals[1].Id, token)).Single().Id.ShouldBe(created.Id);
        (await query.GetCoveragesAsync(approvals[2].Id, token)).ShouldBeEmpty();

        (await repository.DeleteAsync(created.Id, token)).ShouldBeTrue();
        (await query.GetCoveragesAsync(approvals[0].Id, token)).ShouldBeEmpty();
    }

    [Fact]
    public async Task Duplicate_CreateUpdateAndList_ReturnsMainAndDuplicateNumbers()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approvals = await ApprovalTestData.SeedApprovalsAsync(dbContext, "20001", "20002", "20003");
        var services = TestServiceProviderFactory.Create(dbContext);
        var repository = services.GetRequiredService<IApprovalDuplicateRepository>();
        var query = services.GetRequiredService<IApprovalDuplicateQuery>();

        // GetDuplicatesAsync finds the link from the duplicate side as well as from the main side;
        // after the delete, the main side lists nothing.
        var created = await repository.CreateAsync(
            new ApprovalDuplicateCreateDto { MainCertificateId = approvals[0].Id, DuplicateCertificateId = approvals[1].Id, Comment = "Kopi" },
            "kari",
            token);
        var updated = await repository.UpdateAsync(new ApprovalDuplicateUpdateDto { Id = created.Id, Comment = "Samme produkt" }, token);

        (created.MainCertificateNumber, created.DuplicateCertificateName, created.CreatedBy).ShouldBe(("20001", "Produkt 20002", "kari"));
        updated!.Comment.ShouldBe("Samme produkt");
        (await query.GetDuplicatesAsync(approvals[1].Id, token)).Single().MainCertificateName.ShouldBe("Produkt 20001");
        (await query.GetDuplicatesAsync(approvals[2].Id, token)).ShouldBeEmpty();

        (await repository.DeleteAsync(created.Id, token)).ShouldBeTrue();
        (await query.GetDuplicatesAsync(approvals[0].Id, token)).ShouldBeEmpty();
    }

    [Fact]
    public async Task Duplicate_Reassign_StagesTheNewMainWithTheOldMainAndTheOtherDuplicates()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approvals = await ApprovalTestData.SeedApprovalsAsync(dbContext, "20001", "20002", "20003");
        var services = TestServiceProviderFactory.Create(dbContext);
        var repository = services.GetRequiredService<IApprovalDuplicateRepository>();
        // 20001 becomes main over 20002 and 20003, each link commented with its duplicate's
        // number.
        foreach (var duplicate in approvals.Skip(1))
        {
            await repository.CreateAsync(new ApprovalDuplicateCreateDto { MainCertificateId = approvals[0].Id, DuplicateCertificateId = duplicate.Id, Comment = duplicate.Number }, "kari", token);
        }

        // Moving main to 20002 is expected to list 20001, the old main with the new comment, and
        // 20003, which keeps its own comment. Every link is recorded as created by "ola".
        await repository.ReassignAsync(
            new ApprovalDuplicateReassignDto { CurrentMainCertificateId = approvals[0].Id, NewMainCertificateId = approvals[1].Id, Comment = "Ny hoved" },
            "ola",
            token);
        // The test saves the shared context itself after ReassignAsync and before reading the
        // duplicates back.
        await dbContext.SaveChangesAsync(token);

        var duplicates = await services.GetRequiredService<IApprovalDuplicateQuery>().GetDuplicatesAsync(approvals[1].Id, token);
        // Results are ordered by duplicate number because the query's order is not part of the
        // check.
        duplicates.Select(d => (d.MainCertificateNumber, d.DuplicateCertificateNumber, d.Comment, d.CreatedBy)).OrderBy(d => d.DuplicateCertificateNumber)
            .ShouldBe([("20002", "20001", "Ny hoved", "ola"), ("20002", "20003", "20003", "ola")]);
    }

    /// <summary>
    /// On an empty context, id 42 matches nothing: updates return null and deletes return false for
    /// both repositories.
    /// </summary>
    [Fact]
    public async Task UpdateAndDelete_UnknownId_ReturnNullAndFalse()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var services = TestServiceProviderFactory.Create(dbContext);
        var coverages = services.GetRequiredService<IApprovalCoverageRepository>();
        var duplicates = services.GetRequiredService<IApprovalDuplicateRepository>();

        (await coverages.UpdateAsync(new ApprovalCoverageUpdateDto { Id = 42 }, token)).ShouldBeNull();
        (await coverages.DeleteAsync(42, token)).ShouldBeFalse();
        (await duplicates.UpdateAsync(new ApprovalDuplicateUpdateDto { Id = 42 }, token)).ShouldBeNull();
        (await duplicates.DeleteAsync(42, token)).ShouldBeFalse();
    }
}
