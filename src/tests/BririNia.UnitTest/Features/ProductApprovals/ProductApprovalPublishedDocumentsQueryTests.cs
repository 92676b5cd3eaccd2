/*
 * Seeds two approvals that each have one document, then asks the published-documents query for the
 * first approval and expects back only that approval's published document, with its language given
 * as the code and not the name.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Persistence.Model.Entities;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.ProductApprovals;

public class ProductApprovalPublishedDocumentsQueryTests
{
    [Fact]
    public async Task PublishedDocuments_OfAnApproval_ReturnsItsDocumentsWithLanguageCode()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approvals = await ApprovalTestData.SeedApprovalsAsync(dbContext, "20001", "20002");
        var english = new DocumentLanguage { Name = "Engelsk", Code = "en" };
        // The second document belongs to the other approval and leaves Publish unset, so a query
        // that ignored either the approval id or the Publish flag would return a second row.
        dbContext.ApprovalDocuments.AddRange(
            new ApprovalDocument { ApprovalId = approvals[0].Id, FileName = "20001e.pdf", FileType = "pdf", FileDate = new DateTime(2026, 3, 1), Language = english, Publish = true },
            new ApprovalDocument { ApprovalId = approvals[1].Id, FileName = "20002.pdf", FileType = "pdf", Language = english });
        await dbContext.SaveChangesAsync(token);

        var documents = await TestServiceProviderFactory.Create(dbContext)
            .GetRequiredService<IProductApprovalPublishedDocumentsQuery>()
            .GetPublishedDocumentsAsync(approvals[0].Id, token);

        // The expected language is "en", the code, not "Engelsk", so the query reads the
        // language's Code. The FileDate must also come back unchanged.
        documents.Select(d => (d.FileName, d.FileType, d.FileDate, d.Language)).ShouldBe([("20001e.pdf", "pdf", new DateTime(2026, 3, 1), "en")]);
    }
}
