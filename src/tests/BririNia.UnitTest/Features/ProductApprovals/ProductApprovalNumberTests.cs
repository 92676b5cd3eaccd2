/*
 * Tests the services that allocate, hint at, guard and extend product approval numbers, each
 * resolved from the test service provider over a seeded context. The allocator tests save each
 * number before asking for the next, so every allocation sees the ones before it. The guard tests
 * cover the up-front uniqueness check and the turning of a save-time index violation into
 * DuplicateApprovalNumberException. The last test checks which valid-to changes produce extension
 * rows.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Features.ProductApprovals;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.ProductApprovals;

public class ProductApprovalNumberTests
{
    [Fact]
    public async Task AllocateNextProductApprovalNumber_GivesTheNextNumberPerTypePastTheMinimumAndWithThePrefix()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = ProductApprovalSeed.CreateSqliteWithIsNumeric();
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0041");
        // The non-numeric "Utgått" sits beside "0041". The expected "0042" shows it is ignored
        // when finding the highest Enk number.
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "Utgått");
        // 120 is below the Ekom starting point, so the allocator starts from its minimum instead
        // of 121.
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Ekom, "120");
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Avcp, "1071-CPR-7005");
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Nd, "9");
        await dbContext.SaveChangesAsync(token);
        var allocator = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApprovalNumberAllocator>();

        var allocated = new List<string>();
        // Each allocated number is saved before the next call. Without that, the repeated Ekom and
        // Avcp calls would get the same number again.
        foreach (var typeId in new[] { ApprovalTypeId.Ekom, ApprovalTypeId.Avcp, ApprovalTypeId.Ekom, ApprovalTypeId.Avcp, ApprovalTypeId.Enk })
        {
            var number = await allocator.AllocateNextProductApprovalNumberAsync(typeId, token);
            ProductApprovalSeed.Approval(dbContext, typeId, number);
            await dbContext.SaveChangesAsync(token);
            allocated.Add(number);
        }

        // Trace: Ekom skips 120 and gives 3001, then 3002. Avcp keeps the "1071-CPR-" prefix and
        // goes 7005 to 7006 to 7007. Enk goes from 0041 to 0042 with its four-digit padding. Nd
        // ignores 9 and gives 50001. Glasstest has no rows and starts at 10001.
        allocated.ShouldBe(["3001", "1071-CPR-7006", "3002", "1071-CPR-7007", "0042"]);
        (await allocator.AllocateNextProductApprovalNumberAsync(ApprovalTypeId.Nd, token)).ShouldBe("50001");
        (await allocator.AllocateNextProductApprovalNumberAsync(ApprovalTypeId.Glasstest, token)).ShouldBe("10001");
    }

    /// <summary>
    /// These types have no allocated numbers, and the allocator rejects them with
    /// ArgumentOutOfRangeException.
    /// </summary>
    [Theory]
    [InlineData(ApprovalTypeId.Eta)]
    [InlineData(ApprovalTypeId.Gb)]
    [InlineData(ApprovalTypeId.TechnicalApproval)]
    public async Task AllocateNextProductApprovalNumber_RefusesTypesWithoutDatabaseNumbers(ApprovalTypeId typeId)
    {
        await using var dbContext = TestCertContextFactory.Create();
        var allocator = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApprovalNumberAllocator>();

        await Should.ThrowAsync<ArgumentOutOfRangeException>(
            () => allocator.AllocateNextProductApprovalNumberAsync(typeId, TestContext.Current.CancellationToken));
    }

    [Fact]
    public async Task GetNextProductApprovalNumberHint_GivesTheNextNumberOrTheFormatToType()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = ProductApprovalSeed.CreateSqliteWithIsNumeric();
        // Glasstest 10450 gives a hint of 10451, and Enk with no rows gives "0001". Eta and Gb get
        // a format pattern instead of a number, and Cpr is rejected.
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Glasstest, "10450");
        await dbContext.SaveChangesAsync(token);
        var hints = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IProductApprovalNumberHintQuery>();

        (await hints.GetNextProductApprovalNumberHintAsync(ApprovalTypeId.Glasstest, token)).ShouldBe("10451");
        (await hints.GetNextProductApprovalNumberHintAsync(ApprovalTypeId.Enk, token)).ShouldBe("0001");
        (await hints.GetNextProductApprovalNumberHintAsync(ApprovalTypeId.Eta, token)).ShouldBe("nn-nnnn");
        (await hints.GetNextProductApprovalNumberHintAsync(ApprovalTypeId.Gb, token)).ShouldBe("nnnnn");
        await Should.ThrowAsync<ArgumentOutOfRangeException>(
            () => hints.GetNextProductApprovalNumberHintAsync(ApprovalTypeId.Cpr, token));
    }

    /// <summary>
    /// Rows in order: a taken Eta number is refused; it is allowed when the approval that holds it
    /// is excluded; an unused Eta number passes; a blank number counts as missing and is refused;
    /// the same text under Enk passes.
    /// </summary>
    [Theory]
    [InlineData(ApprovalTypeId.Eta, "12-3456", false, true)]
    [InlineData(ApprovalTypeId.Eta, "12-3456", true, false)]
    [InlineData(ApprovalTypeId.Eta, "12-9999", false, false)]
    [InlineData(ApprovalTypeId.Eta, " ", false, true)]
    [InlineData(ApprovalTypeId.Enk, "12-3456", false, false)]
    public async Task EnsureProductApprovalNumberIsUnique_RefusesATakenOrMissingEtaNumber(
        ApprovalTypeId typeId, string number, bool excludeTakenApproval, bool refused)
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var taken = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Eta, "12-3456");
        await dbContext.SaveChangesAsync(token);
        var guard = TestServiceProviderFactory.Create(dbContext).GetRequiredService<ProductApprovalNumberGuard>();

        // Wrapping the call in a lambda lets one expression be either awaited or handed to
        // ThrowAsync.
        var check = () => guard.EnsureProductApprovalNumberIsUniqueAsync(typeId, number, excludeTakenApproval ? taken.Id : null, token);

        if (refused)
            await Should.ThrowAsync<DuplicateApprovalNumberException>(check);
        else
            await check();
    }

    [Fact]
    public async Task SaveChangesWithApprovalNumberGuard_TurnsTheEtaUniqueIndexIntoADuplicateNumberError()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Eta, "12-3456");
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0001");
        var guard = TestServiceProviderFactory.Create(dbContext).GetRequiredService<ProductApprovalNumberGuard>();
        await guard.SaveChangesWithApprovalNumberGuardAsync(token);

        // A second Enk "0001" saves without error, so Enk numbers have no unique index.
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0001");
        await guard.SaveChangesWithApprovalNumberGuardAsync(token);
        // A second Eta "12-3456" stays pending. The next guarded save hits the index and is
        // expected to surface as DuplicateApprovalNumberException.
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Eta, "12-3456");

        await Should.ThrowAsync<DuplicateApprovalNumberException>(() => guard.SaveChangesWithApprovalNumberGuardAsync(token));
    }

    [Fact]
    public async Task ValidToExtensionWriter_RecordsEachExtensionWithTheFirstOriginalDate()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approval = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0001");
        await dbContext.SaveChangesAsync(token);
        var writer = TestServiceProviderFactory.Create(dbContext).GetRequiredService<ProductApprovalValidToExtensionWriter>();
        DateTime d2026 = new(2026, 6, 30), d2027 = new(2027, 6, 30), d2028 = new(2028, 6, 30);

        // The first extension, 2026 to 2027 by employee 7, is saved so later calls can find the
        // original date.
        await writer.AddIfNeededAsync(approval, new ProductApprovalValidToExtensionChange(d2026, d2027), 7, token);
        await dbContext.SaveChangesAsync(token);
        // This extension by no employee is recorded. Its OriginalValidToDate stays 2026 from the
        // first extension, not 2027.
        await writer.AddIfNeededAsync(approval, new ProductApprovalValidToExtensionChange(d2027, d2028), null, token);
        // Moving the date back from 2028 to 2027 adds no row.
        await writer.AddIfNeededAsync(approval, new ProductApprovalValidToExtensionChange(d2028, d2027), 7, token);
        // Without a previous valid-to date, no extension is recorded.
        await writer.AddIfNeededAsync(approval, new ProductApprovalValidToExtensionChange(null, d2028), 7, token);
        await dbContext.SaveChangesAsync(token);

        // Only two rows exist. Both carry the first original date 2026, with previous and new
        // dates and the employee taken from each recorded change.
        dbContext.ProductApprovalValidToExtensions
            .OrderBy(extension => extension.Id)
            .Select(extension => new { extension.ProductApprovalId, extension.OriginalValidToDate, extension.PreviousValidToDate, extension.NewValidToDate, extension.ExtendedByEmployeeId })
            .ToList()
            .ShouldBe([
                new { ProductApprovalId = approval.Id, OriginalValidToDate = d2026, PreviousValidToDate = d2026, NewValidToDate = d2027, ExtendedByEmployeeId = (int?)7 },
                new { ProductApprovalId = approval.Id, OriginalValidToDate = d2026, PreviousValidToDate = d2027, NewValidToDate = d2028, ExtendedByEmployeeId = (int?)null }
            ]);
    }
}
