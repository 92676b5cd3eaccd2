/*
 * Tests the published-document services: publishing file metadata for an approval, looking up a
 * published file, and deleting a document together with its stored file. Repositories here stage
 * changes, and the test calls SaveChangesAsync itself before reading rows back. CreateServices
 * builds the provider with a clock fixed at Now; the expected FileDate values depend on it, and
 * ApprovalDocumentTests reuses it.
 */
using BririNia.Application.Common.Results;
using BririNia.Application.Features.Documents;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using BririNia.UnitTest.Features.ProductApprovals;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Documents;

public class PublishedDocumentTests
{
    /// <summary>
    /// Shared by the fixed clock and the expected FileDate values, so the two agree exactly.
    /// </summary>
    private static readonly DateTime Now = new(2026, 5, 4, 10, 30, 0);

    [Fact]
    public async Task Publish_NewAndReplacedFiles_StagesTheirDocumentsWithLanguageFromTheNameAndGivesTheReplacedKeys()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approval = (await ApprovalTestData.SeedApprovalsAsync(dbContext, "20001"))[0];
        // This existing row is republished below with a new key, which makes "old-key" the
        // replaced key.
        dbContext.ApprovalDocuments.Add(new ApprovalDocument { ApprovalId = approval.Id, FileName = "20001sf.pdf", StorageKey = "old-key", LanguageId = 1 });
        await dbContext.SaveChangesAsync(token);
        var repository = CreateServices(dbContext).GetRequiredService<IPublishedDocumentMetadataRepository>();

        // Four files: one replaces the existing row, one carries inline bytes and no key, and two
        // are new with keys.
        var replaced = await repository.PublishAsync(
            approval.Id,
            [
                new PublishDownloadDocumentMetadata("20001sf.pdf", "new-key", null),
                new PublishDownloadDocumentMetadata("20001se.docx", null, [1, 2]),
                new PublishDownloadDocumentMetadata("20001gt.pdf", "t-key", null),
                new PublishDownloadDocumentMetadata("20001s.pdf", "s-key", null)
            ],
            publish: true,
            token);
        // PublishAsync only stages the rows, so they reach the database only through this save.
        await dbContext.SaveChangesAsync(token);

        // Only the replaced row had an earlier key, so it is the single key returned.
        replaced.ShouldBe(["old-key"]);
        var documents = await dbContext.ApprovalDocuments.Where(d => d.ApprovalId == approval.Id).OrderBy(d => d.FileName).ToListAsync(token);
        // Language follows the suffix after the approval number: s gives 1, se 2, gt 3 and sf 4.
        // The replaced row moves from 1 to 4, so its language is set from the name, not kept.
        // Every row is published and stamped with Now.
        documents.Select(d => (d.FileName, d.LanguageId, d.StorageKey, d.Publish, d.FileDate)).ShouldBe(
        [
            ("20001gt.pdf", 3, "t-key", true, Now),
            ("20001s.pdf", 1, "s-key", true, Now),
            ("20001se.docx", 2, null, true, Now),
            ("20001sf.pdf", 4, "new-key", true, Now)
        ]);
        // In file-name order, index 2 is 20001se.docx, the file whose bytes were passed inline.
        documents[2].FileData.ShouldBe(new byte[] { 1, 2 });
    }

    [Fact]
    public async Task Publish_UnknownApproval_Throws()
    {
        // No approvals are seeded, so approval 42 does not exist.
        await using var dbContext = TestCertContextFactory.Create();
        var repository = CreateServices(dbContext).GetRequiredService<IPublishedDocumentMetadataRepository>();

        await Should.ThrowAsync<InvalidOperationException>(
            () => repository.PublishAsync(42, [new PublishDownloadDocumentMetadata("42s.pdf", null, null)], true, TestContext.Current.CancellationToken));
    }

    [Fact]
    public async Task Get_PublishedFileOfTheApproval_ReturnsItsKeyAndData_ElseNull()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approvals = await ApprovalTestData.SeedApprovalsAsync(dbContext, "20001", "20002");
        dbContext.ApprovalDocuments.AddRange(
            new ApprovalDocument { ApprovalId = approvals[0].Id, FileName = "20001s.pdf", StorageKey = "key", FileData = [7], Publish = true, LanguageId = 1 },
            new ApprovalDocument { ApprovalId = approvals[0].Id, FileName = "20001se.pdf", Publish = false, LanguageId = 1 });
        await dbContext.SaveChangesAsync(token);
        var query = CreateServices(dbContext).GetRequiredService<IPublishedDocumentQuery>();

        // Lookup is by approval and file name: the unpublished file, and the same name under the
        // other approval, both give null.
        var found = await query.GetAsync(approvals[0].Id, "20001s.pdf", token);
        found!.StorageKey.ShouldBe("key");
        found.FileData.ShouldBe(new byte[] { 7 });
        (await query.GetAsync(approvals[0].Id, "20001se.pdf", token)).ShouldBeNull();
        (await query.GetAsync(approvals[1].Id, "20001s.pdf", token)).ShouldBeNull();
    }

    /// <summary>
    /// A key with reachable storage is removed and its key returned. No key with storage
    /// unreachable is still removed with a null key, as there is no stored file to reach. A key
    /// with unreachable storage fails as ServiceUnavailable and keeps the row. An unknown id fails
    /// as NotFound.
    /// </summary>
    [Theory]
    [InlineData("key", true, null, "key")]
    [InlineData(null, false, null, null)]
    [InlineData("key", false, ResultFailureKind.ServiceUnavailable, null)]
    [InlineData(null, true, ResultFailureKind.NotFound, null)]
    public async Task Delete_StagesTheRemovalUnlessNotFoundOrTheStoredFileCannotBeReached(
        string? storageKey, bool storageAvailable, ResultFailureKind? failure, string? deletedKey)
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var document = new ApprovalDocument { FileName = "20001s.pdf", StorageKey = storageKey, LanguageId = 1 };
        dbContext.ApprovalDocuments.Add(document);
        await dbContext.SaveChangesAsync(token);
        // 999 is never assigned here, so the NotFound case looks up a document that does not
        // exist.
        var id = failure == ResultFailureKind.NotFound ? 999 : document.Id;

        var result = await CreateServices(dbContext).GetRequiredService<IPublishedDocumentDeletionRepository>().DeleteAsync(id, storageAvailable, token);
        // The save applies any staged removal; in the failure cases the row is expected to survive
        // it.
        await dbContext.SaveChangesAsync(token);

        if (failure is null)
        {
            result.ShouldBeOfType<Result<PublishedDocumentDeletion>.Succeeded>().Value.StorageKey.ShouldBe(deletedKey);
            (await dbContext.ApprovalDocuments.AnyAsync(token)).ShouldBeFalse();
        }
        else
        {
            result.ShouldBeOfType<Result<PublishedDocumentDeletion>.Failed>().Failure.Kind.ShouldBe(failure.Value);
            (await dbContext.ApprovalDocuments.AnyAsync(token)).ShouldBeTrue();
        }
    }

    // The persistence services with the clock fixed at Now (local time taken as UTC).
    internal static IServiceProvider CreateServices(CertContext dbContext)
    {
        // The TimeProvider registration is handed to Build, so services built from it read the
        // fixed clock.
        var services = new ServiceCollection().AddSingleton<TimeProvider>(new FixedTimeProvider());
        // Services are resolved from a new scope of the built provider.
        return TestServiceProviderFactory.Build(dbContext, services).CreateScope().ServiceProvider;
    }

    private sealed class FixedTimeProvider : TimeProvider
    {
        /// <summary>
        /// Local time is UTC here, so local and UTC readings of the clock give the same wall time
        /// and match Now whichever the code stores.
        /// </summary>
        public override TimeZoneInfo LocalTimeZone => TimeZoneInfo.Utc;

        /// <summary>
        /// Now is taken as a UTC instant with zero offset.
        /// </summary>
        public override DateTimeOffset GetUtcNow() => new(Now, TimeSpan.Zero);
    }
}
