/*
 * Checks the submission-side queries, namely file references, internal files, mutation facts and
 * approval prefill, against the scoped submissions from ApplicationSeed. Each read takes an
 * ApplicationReadAccessScope and is expected to return null when the scope cannot see the
 * submission or the item does not belong to it.
 */
using BririNia.Application.Features.Applications;
using BririNia.Application.Features.Applications.FollowUp;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;
using static BririNia.UnitTest.Features.Applications.ApplicationSeed;

namespace BririNia.UnitTest.Features.Applications;

public class ApplicationSubmissionQueryTests
{
    /// <summary>
    /// The first value is the reading employee; full read shows every seeded submission, so tests
    /// use this scope when only the item lookup is under test.
    /// </summary>
    private static readonly ApplicationReadAccessScope ReadAll = new(1, CanReadAll: true, AssignedProductsOnly: false, CanReadPeople: false);

    /// <summary>
    /// Full read shows all six. Assigned-only access for leader 20 shows assigned and
    /// approved-under-work but not other (leader 21), person (no leader), archived, or
    /// approved-valid, whose processed approval has the other status. Reading people alone shows
    /// only the GenericProductApproval submission; both flags show the union, and no flag shows
    /// nothing.
    /// </summary>
    [Theory]
    [InlineData(true, false, false, "approved-under-work,approved-valid,archived,assigned,other,person")]
    [InlineData(false, true, false, "approved-under-work,assigned")]
    [InlineData(false, false, true, "person")]
    [InlineData(false, true, true, "approved-under-work,assigned,person")]
    [InlineData(false, false, false, "")]
    public async Task GetContractPathAsync_FollowsTheReadAccessScope(bool canReadAll, bool assignedProductsOnly, bool canReadPeople, string visible)
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var submissions = await SeedScopedSubmissionsAsync(dbContext);
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationFileReferenceQuery>();
        var scope = new ApplicationReadAccessScope(HeadOfResearchId, canReadAll, assignedProductsOnly, canReadPeople);

        var readable = new List<string>();
        // Sorting by number makes the joined list comparable with the expected string.
        foreach (var submission in submissions.Values.OrderBy(value => value.SubmissionNumber))
        {
            // A null path means the scope cannot read that submission; a path must be the one
            // Submission derived from the number.
            if (await query.GetContractPathAsync(submission.Id, scope, cancellationToken) is { } path)
            {
                path.ShouldBe("contracts/" + submission.SubmissionNumber + ".pdf");
                readable.Add(submission.SubmissionNumber);
            }
        }

        string.Join(",", readable).ShouldBe(visible);
    }

    [Fact]
    public async Task GetAttachmentAsync_ReturnsTheSubmissionsOwnAttachmentOnly()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var submissions = await SeedScopedSubmissionsAsync(dbContext);
        var attachment = new ApplicationSubmissionAttachment { Id = Guid.NewGuid(), ApplicationSubmissionId = submissions["assigned"].Id, StoragePath = "a/1", FileName = "tegning.pdf", ContentType = "application/pdf", SizeBytes = 10 };
        dbContext.ApplicationSubmissionAttachments.Add(attachment);
        await dbContext.SaveChangesAsync(cancellationToken);
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationFileReferenceQuery>();
        // The attachment belongs to assigned only, so asking under other's id gives null; a
        // people-only scope cannot see the technical-approval submission assigned and gets null
        // too.
        var peopleOnly = new ApplicationReadAccessScope(HeadOfResearchId, false, false, true);

        (await query.GetAttachmentAsync(submissions["assigned"].Id, attachment.Id, ReadAll, cancellationToken))
            .ShouldBe(new ApplicationFileReference("a/1", "tegning.pdf", "application/pdf"));
        (await query.GetAttachmentAsync(submissions["other"].Id, attachment.Id, ReadAll, cancellationToken)).ShouldBeNull();
        (await query.GetAttachmentAsync(submissions["assigned"].Id, attachment.Id, peopleOnly, cancellationToken)).ShouldBeNull();
    }

    [Fact]
    public async Task InternalFileQuery_ReturnsAFileOfTheWorkflowThatTheScopeReads()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var submissions = await SeedScopedSubmissionsAsync(dbContext);
        var file = new ApplicationInternalAttachment { Id = Guid.NewGuid(), ApplicationSubmissionId = submissions["assigned"].Id, StoragePath = "internal/1", FileName = "notat.docx", ContentType = "application/msword", UploadedByEmployeeId = HeadOfResearchId };
        dbContext.ApplicationInternalAttachments.Add(file);
        await dbContext.SaveChangesAsync(cancellationToken);
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationInternalFileQuery>();
        // Leader 21 with assigned-only access cannot see leader 20's submission, and the file is
        // not found under the other submission's id either.
        var otherLeader = new ApplicationReadAccessScope(OtherHeadOfResearchId, false, true, false);

        (await query.GetAsync(submissions["assigned"].Id, file.Id, ReadAll, cancellationToken))
            .ShouldBe(new InternalApplicationFileReference("internal/1", "notat.docx", "application/msword"));
        (await query.GetAsync(submissions["assigned"].Id, file.Id, otherLeader, cancellationToken)).ShouldBeNull();
        (await query.GetAsync(submissions["other"].Id, file.Id, ReadAll, cancellationToken)).ShouldBeNull();
    }

    [Fact]
    public async Task MutationFacts_ReadTheStateAndFindAnotherSubmissionHoldingTheApproval()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var submissions = await SeedScopedSubmissionsAsync(dbContext);
        // The state holds status and processed approval id. ApprovalExistsAsync checks existence
        // only, so 101 counts whatever its status. A conflict is another submission that already
        // processed the approval: checking assigned against 100 returns approved-valid's number,
        // while approved-valid itself is excluded and gets null.
        var facts = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationSubmissionMutationFacts>();

        (await facts.GetStateAsync(submissions["approved-valid"].Id, cancellationToken))
            .ShouldBe(new ApplicationSubmissionMutationState(ApplicationStatus.Approved, 100, null));
        (await facts.GetStateAsync(Guid.NewGuid(), cancellationToken)).ShouldBeNull();
        (await facts.ApprovalExistsAsync(101, cancellationToken)).ShouldBeTrue();
        (await facts.ApprovalExistsAsync(999, cancellationToken)).ShouldBeFalse();
        (await facts.FindProcessedApprovalConflictAsync(submissions["assigned"].Id, 100, cancellationToken)).ShouldBe("approved-valid");
        (await facts.FindProcessedApprovalConflictAsync(submissions["approved-valid"].Id, 100, cancellationToken)).ShouldBeNull();
    }

    [Fact]
    public async Task PrefillQuery_GetSourceAsync_ReadsTheSubmissionInScope()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var submissions = await SeedScopedSubmissionsAsync(dbContext);
        dbContext.ApplicationSubmissionProductGroups.AddRange(
            new ApplicationSubmissionProductGroup { ApplicationSubmissionId = submissions["person"].Id, ProductGroupId = 5 },
            new ApplicationSubmissionProductGroup { ApplicationSubmissionId = submissions["person"].Id, ProductGroupId = 6 });
        await dbContext.SaveChangesAsync(cancellationToken);
        // The source carries company 1's name and org number, the seeded payload and no leader,
        // and its group ids are compared without regard to order. Leader 20 with assigned-only
        // access gets null for the other submission.
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationApprovalPrefillQuery>();

        var source = await query.GetSourceAsync(submissions["person"].Id, ReadAll, cancellationToken);

        source.ShouldNotBeNull();
        (source.ApprovalTypeId, source.CompanyId, source.CompanyName, source.CompanyOrgNumber, source.PayloadJson, source.AssignedHeadOfResearchId)
            .ShouldBe((ApprovalTypeId.GenericProductApproval, (int?)1, "Takverk AS", "987 654 321", "{\"number\":\"person\"}", (int?)null));
        source.ProductGroupIds.ShouldBe([5, 6], ignoreOrder: true);
        (await query.GetSourceAsync(submissions["other"].Id, new ApplicationReadAccessScope(HeadOfResearchId, false, true, false), cancellationToken)).ShouldBeNull();
    }

    [Theory]
    [InlineData(42, null, 42, true)]
    [InlineData(null, "  ", null, false)]
    [InlineData(null, "987654321", 1, true)]
    [InlineData(null, "111 222 333", null, false)]
    [InlineData(null, "555", null, false)]
    public async Task PrefillQuery_ResolveCompanyAsync_TakesTheGivenIdOrTheOneCompanyWithTheOrgNumber(int? resolvedId, string? orgNumber, int? expectedId, bool resolved)
    {
        await using var dbContext = TestCertContextFactory.Create();
        // A given id comes back resolved even though no company 42 exists, and a blank org number
        // resolves nothing. Org numbers are compared without spaces: 987654321 finds company 1,
        // 111 222 333 matches both companies 2 and 3 and so resolves none, and 555 matches
        // nothing.
        dbContext.Companies.AddRange(
            new Company { Id = 1, Name = "Takverk AS", OrgNumber = "987 654 321" },
            new Company { Id = 2, Name = "Dobbel A", OrgNumber = "111222333" },
            new Company { Id = 3, Name = "Dobbel B", OrgNumber = "111 222 333" });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationApprovalPrefillQuery>();

        var resolution = await query.ResolveCompanyAsync(resolvedId, orgNumber, TestContext.Current.CancellationToken);

        resolution.ShouldBe(new ApplicationCompanyResolution(expectedId, resolved));
    }

    [Fact]
    public async Task PrefillQuery_ResolveDisciplineIdByNameAsync_MatchesTheName()
    {
        await using var dbContext = TestCertContextFactory.Create();
        dbContext.ApprovalDisciplines.Add(new ApprovalDiscipline { Id = 4, Name = "Sveising" });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        // An exact name gives its discipline id, and an unknown name gives null.
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationApprovalPrefillQuery>();

        (await query.ResolveDisciplineIdByNameAsync("Sveising", TestContext.Current.CancellationToken)).ShouldBe(4);
        (await query.ResolveDisciplineIdByNameAsync("Maling", TestContext.Current.CancellationToken)).ShouldBeNull();
    }
}
