/*
 * Drives the review workflow repository through one submission's life: read state, patch review
 * metadata, assign a research leader for forwarding, record a successful forward, archive and
 * restore. The other tests check that each call on an unknown id returns null or does nothing,
 * which employees count as eligible leaders, and how product group ids are filtered against stored
 * groups.
 */
using BririNia.Application.Features.Applications;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;
using static BririNia.UnitTest.Features.Applications.ApplicationSeed;

namespace BririNia.UnitTest.Features.Applications;

public class ApplicationReviewWorkflowRepositoryTests
{
    [Fact]
    public async Task ReviewWorkflow_TakesASubmissionThroughReviewForwardingArchiveAndRestore()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        await SeedEmployeesAsync(dbContext);
        dbContext.ProductGroups.AddRange(new ProductGroup { Id = 5, Name = "Tak" }, new ProductGroup { Id = 6, Name = "Vegg" }, new ProductGroup { Id = 7, Name = "Golv" });
        // No leader is assigned, so the starting state holds nulls where the leader and archive
        // data later appear.
        var submission = Submission("S-1", headOfResearchId: null);
        submission.ProductGroups = [new ApplicationSubmissionProductGroup { ProductGroupId = 5 }, new ApplicationSubmissionProductGroup { ProductGroupId = 6 }];
        dbContext.ApplicationSubmissions.Add(submission);
        await dbContext.SaveChangesAsync(cancellationToken);
        // Clearing the tracker makes the repository load the submission from the store instead of
        // reusing the instance added above.
        dbContext.ChangeTracker.Clear();
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationReviewWorkflowRepository>();
        var id = submission.Id;

        (await repository.GetStateAsync(id, cancellationToken)).ShouldBe(
            new ApplicationReviewWorkflowState(id, ApprovalTypeId.TechnicalApproval, ApplicationStatus.Pending, null, null, null));

        // The patch replaces product groups 5 and 6 with 6 and 7, so 5 drops out and the returned
        // groups carry their names; the approval type changes as well.
        var reviewed = await repository.UpdateReviewMetadataAsync(
            id, new ApplicationReviewMetadataPatchDto { ApprovalTypeId = ApprovalTypeId.ProductCertificate, SpecialistAreas = "Fukt", ProductGroupIds = [6, 7] }, cancellationToken);
        reviewed!.ApprovalTypeId.ShouldBe(ApprovalTypeId.ProductCertificate);
        reviewed.SpecialistAreas.ShouldBe("Fukt");
        reviewed.ProductGroups.ShouldBe([new ApplicationSubmissionProductGroupDto(6, "Vegg"), new ApplicationSubmissionProductGroupDto(7, "Golv")]);

        // The leader's name is read from seeded employee 2, and the given time becomes AssignedAt.
        var assigned = await repository.AssignForForwardingAsync(id, 2, new DateTime(2026, 6, 2), cancellationToken);
        (assigned!.AssignedHeadOfResearchId, assigned.AssignedHeadOfResearchName, assigned.AssignedAt).ShouldBe(((int?)2, "Are Berg", (DateTime?)new DateTime(2026, 6, 2)));

        // Returns nothing; its time shows up as LastForwardedAt on the archive result.
        await repository.MarkForwardingSucceededAsync(id, new DateTime(2026, 6, 3), cancellationToken);
        // Employee 1 archives, and the result reports that employee's name.
        var archived = await repository.ArchiveAsync(id, 1, new DateTime(2026, 6, 4), cancellationToken);
        (archived!.LastForwardedAt, archived.ArchivedAt, archived.ArchivedByEmployeeName).ShouldBe(((DateTime?)new DateTime(2026, 6, 3), (DateTime?)new DateTime(2026, 6, 4), "Siri Sande"));
        (await repository.GetStateAsync(id, cancellationToken))!.ArchivedAt.ShouldBe(new DateTime(2026, 6, 4));

        // Restore clears both archive fields while the patched type and leader 2 remain; the final
        // state's last field is that leader, and the status is still Pending.
        var restored = await repository.RestoreAsync(id, cancellationToken);
        (restored!.ArchivedAt, restored.ArchivedByEmployeeId).ShouldBe((null, null));
        (await repository.GetStateAsync(id, cancellationToken)).ShouldBe(
            new ApplicationReviewWorkflowState(id, ApprovalTypeId.ProductCertificate, ApplicationStatus.Pending, null, null, 2));
    }

    [Fact]
    public async Task ReviewWorkflow_OnAnUnknownSubmission_ReturnsNothing()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationReviewWorkflowRepository>();
        // A fresh Guid that was never saved.
        var id = Guid.NewGuid();

        (await repository.GetStateAsync(id, cancellationToken)).ShouldBeNull();
        (await repository.UpdateReviewMetadataAsync(id, new ApplicationReviewMetadataPatchDto(), cancellationToken)).ShouldBeNull();
        (await repository.AssignForForwardingAsync(id, 2, DateTime.UtcNow, cancellationToken)).ShouldBeNull();
        (await repository.ArchiveAsync(id, 1, DateTime.UtcNow, cancellationToken)).ShouldBeNull();
        (await repository.RestoreAsync(id, cancellationToken)).ShouldBeNull();
        // This call has no result, so the test only requires it to finish without throwing.
        await repository.MarkForwardingSucceededAsync(id, DateTime.UtcNow, cancellationToken);
    }

    /// <summary>
    /// Only 2 is an active research leader with an e-mail: 1 is SIC only, 3 has left, 4 has no
    /// e-mail and 99 does not exist.
    /// </summary>
    [Theory]
    [InlineData(2, true)]
    [InlineData(1, false)]
    [InlineData(3, false)]
    [InlineData(4, false)]
    [InlineData(99, false)]
    public async Task GetEligibleResearchLeaderAsync_TakesAnActiveResearchLeaderWithEmail(int employeeId, bool eligible)
    {
        await using var dbContext = TestCertContextFactory.Create();
        await SeedEmployeesAsync(dbContext);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationReviewWorkflowRepository>();

        var leader = await repository.GetEligibleResearchLeaderAsync(employeeId, TestContext.Current.CancellationToken);

        (leader?.Id).ShouldBe(eligible ? employeeId : null);
    }

    /// <summary>
    /// The unknown 99 is dropped and the rest come back as [5, 7], ascending rather than in the
    /// input order [7, 99, 5]; an empty list gives an empty result.
    /// </summary>
    [Fact]
    public async Task FindExistingProductGroupIdsAsync_KeepsTheIdsThatExistInOrder()
    {
        await using var dbContext = TestCertContextFactory.Create();
        dbContext.ProductGroups.AddRange(new ProductGroup { Id = 5, Name = "Tak" }, new ProductGroup { Id = 7, Name = "Golv" });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationReviewWorkflowRepository>();

        (await repository.FindExistingProductGroupIdsAsync([7, 99, 5], TestContext.Current.CancellationToken)).ShouldBe([5, 7]);
        (await repository.FindExistingProductGroupIdsAsync([], TestContext.Current.CancellationToken)).ShouldBeEmpty();
    }
}
