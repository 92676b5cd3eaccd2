/*
 * Tests whether the portfolio access query reports the right two flags for an approval: whether it
 * exists, and whether the given portfolio access reaches it. Each case builds a
 * RevisionPortfolioAccess for one of two seeded employees, with or without the own-portfolio
 * permission, and asks about the seeded approval or an id next to it.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.RevisionChecklists;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;
using static BririNia.UnitTest.Features.RevisionChecklists.RevisionChecklistSeed;

namespace BririNia.UnitTest.Features.RevisionChecklists;

public class RevisionChecklistAccessQueryTests
{
    // A checklist is reached through its approval in the revision portfolio: here, by the head of research's own portfolio.
    [Theory]
    [InlineData("headOfResearch", true, true, true)]
    [InlineData("revisionOfficer", true, true, false)]
    [InlineData("headOfResearch", false, true, false)]
    [InlineData("unknownApproval", true, false, false)]
    public async Task GetRevisionPortfolioApprovalAccessAsync_ReachesTheChecklistsApprovalThroughThePortfolioScope(
        string who, bool canReadOwnResearchPortfolio, bool exists, bool accessible)
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var seeded = await ApprovalAsync(dbContext);
        // Only the revisionOfficer case acts as the revision officer; every other case,
        // unknownApproval included, acts as the head of research.
        var access = new RevisionPortfolioAccess
        {
            EmployeeId = who == "revisionOfficer" ? seeded.RevisionOfficer.Id : seeded.HeadOfResearch.Id,
            CanReadOwnResearchPortfolio = canReadOwnResearchPortfolio
        };
        // The seeded id plus one is expected to be reported as not existing, and so as not
        // accessible.
        var approvalId = who == "unknownApproval" ? seeded.Approval.Id + 1 : seeded.Approval.Id;

        var result = await TestServiceProviderFactory.Create(dbContext).GetRequiredService<IRevisionChecklistAccessQuery>()
            .GetRevisionPortfolioApprovalAccessAsync(approvalId, access, TestContext.Current.CancellationToken);

        // Access needs both the permission and the head-of-research employee: the revision officer
        // gets no access even with the permission.
        result.ShouldBe(new RevisionPortfolioApprovalAccessResult(exists, accessible));
    }
}
