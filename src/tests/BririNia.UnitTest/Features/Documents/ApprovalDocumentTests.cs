/*
 * Tests the approval document queries and repositories against a test CertContext: listing an
 * approval's documents, reading its storage context, publishing a URL as a document, and claiming
 * a stored document for migration. Each test seeds approvals through ApprovalTestData, saves,
 * resolves one service from a provider built on that same context, then checks the returned values
 * and the rows read back.
 */
using BririNia.Application.Features.Documents;
using BririNia.Application.Storage;
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using BririNia.UnitTest.Features.ProductApprovals;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Documents;

public class ApprovalDocumentTests
{
    [Fact]
    public async Task List_DocumentsOfTheApproval_WithTheirLanguageCode()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approvals = await ApprovalTestData.SeedApprovalsAsync(dbContext, "20001", "20002");
        // Both documents share one language row; the list reports its Code, "no", not its Name.
        var norwegian = new DocumentLanguage { Name = "Norsk", Code = "no" };
        dbContext.ApprovalDocuments.AddRange(
            new ApprovalDocument { ApprovalId = approvals[0].Id, FileName = "20001s.pdf", FileType = "pdf", FileDate = new DateTime(2026, 2, 1), Language = norwegian },
            new ApprovalDocument { ApprovalId = approvals[1].Id, FileName = "20002s.pdf", Language = norwegian });
        await dbContext.SaveChangesAsync(token);

        // Only the first approval's document is expected; the second approval's document must not
        // appear.
        var documents = await TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApprovalDocumentListQuery>().GetAsync(approvals[0].Id, token);

        documents.Select(d => (d.FileName, d.FileType, d.FileDate, d.Language)).ShouldBe([("20001s.pdf", "pdf", new DateTime(2026, 2, 1), "no")]);
    }

    [Fact]
    public async Task StorageContext_GivesNumberAndHolder_AndThrowsForAnUnknownApproval()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approvals = await ApprovalTestData.SeedApprovalsAsync(dbContext, "20001", "20002");
        // Only the first approval gets a holder, so the second shows that a missing holder comes
        // back as a null id and a null name.
        approvals[0].Holder = new Company { Name = "Fjordbygg AS" };
        await dbContext.SaveChangesAsync(token);
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApprovalDocumentStorageContextQuery>();

        (await query.GetAsync(approvals[0].Id, token)).ShouldBe(new ApprovalDocumentStorageContext(approvals[0].Id, "20001", approvals[0].HolderId, "Fjordbygg AS"));
        (await query.GetAsync(approvals[1].Id, token)).ShouldBe(new ApprovalDocumentStorageContext(approvals[1].Id, "20002", null, null));
        // An id with no approval throws rather than returning null.
        await Should.ThrowAsync<InvalidOperationException>(() => query.GetAsync(999, token));
    }

    [Fact]
    public async Task PublishUrl_AddsAPublishedUrlDocument_AndUpdatesItWhenPublishedAgain()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approval = (await ApprovalTestData.SeedApprovalsAsync(dbContext, "20001"))[0];
        const string url = "https://example.org/20001";
        // The existing file document has language 2; the URL document is expected to get language
        // 1 regardless of it.
        dbContext.ApprovalDocuments.Add(new ApprovalDocument { ApprovalId = approval.Id, FileName = "20001s.pdf", FileType = "pdf", LanguageId = 2 });
        await dbContext.SaveChangesAsync(token);
        // Built with PublishedDocumentTests.CreateServices, whose fixed clock lets FileDate be
        // compared with an exact value.
        var repository = PublishedDocumentTests.CreateServices(dbContext).GetRequiredService<IDocumentUrlRepository>();

        await repository.PublishAsync(approval.Id, url, token);
        // The URL becomes the new document's FileName.
        var document = await dbContext.ApprovalDocuments.SingleAsync(d => d.FileName == url, token);
        // Changing the data and the publish flag shows that the second publish resets them on this
        // row rather than adding a third row.
        document.FileData = [1];
        document.Publish = false;
        await repository.PublishAsync(approval.Id, url, token);

        var documents = await dbContext.ApprovalDocuments.Where(d => d.ApprovalId == approval.Id).ToListAsync(token);
        // Only the original file and one URL document exist, so publishing the same URL twice does
        // not duplicate it.
        documents.Count.ShouldBe(2);
        (document.FileType, document.Publish, document.LanguageId, document.FileData, document.FileDate).ShouldBe(("URL", (bool?)true, 1, (byte[]?)null, new DateTime(2026, 5, 4, 10, 30, 0)));
    }

    [Fact]
    public async Task TryMarkMigrated_ClaimsADocumentWithDataAndNoStorageKeyOnce()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var language = new DocumentLanguage { Name = "Norsk", Code = "no" };
        var legacy = new ApprovalDocument { FileName = "20001s.pdf", FileData = [1, 2, 3], Language = language };
        var empty = new ApprovalDocument { FileName = "20001se.pdf", Language = language };
        dbContext.ApprovalDocuments.AddRange(legacy, empty);
        await dbContext.SaveChangesAsync(token);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IDocumentMigrationOwnershipRepository>();

        (await repository.TryMarkMigratedAsync(legacy.Id, "approvals/20001s.pdf", token)).ShouldBe(1);
        (await repository.TryMarkMigratedAsync(legacy.Id, "approvals/other.pdf", token)).ShouldBe(0);
        (await repository.TryMarkMigratedAsync(empty.Id, "approvals/20001se.pdf", token)).ShouldBe(0);

        (await dbContext.ApprovalDocuments.AsNoTracking().OrderBy(d => d.Id).Select(d => d.StorageKey).ToListAsync(token)).ShouldBe(["approvals/20001s.pdf", null]);
    }
}
