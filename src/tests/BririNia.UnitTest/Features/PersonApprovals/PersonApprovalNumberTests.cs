/*
 * Covers how approval numbers are allocated for a discipline. The candidate query returns a
 * proposed next number. The registry's ClaimNextAsync and TryClaimAsync also write a claim row,
 * and they must run inside a database transaction. A discipline range has a minimum and an
 * optional maximum, and the next number follows the highest in-range number already held by the
 * discipline's approvals, or, for the registry, by approvals and claims together. Numbers are
 * zero-padded to five digits, and outcomes with no number are reported through a status instead of
 * an exception.
 */
using BririNia.Application.Features.PersonApprovals;
using BririNia.Persistence.Model.Entities;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.PersonApprovals;

public class PersonApprovalNumberTests
{
    [Fact]
    public async Task GetNextNumberCandidateAsync_GivesTheNumberAfterTheDisciplinesLast_WithOrWithoutStandard()
    {
        await using var dbContext = TestCertContextFactory.Create();
        // The discipline's numbers 00105 and 00102, the non-numeric ABC, and 00107 attached
        // directly below give 00108. The second discipline's 00500 does not raise the result.
        var discipline = await PersonApprovalSeed.DisciplineAsync(dbContext, 100, 199, "00105", "00102", "ABC");
        await PersonApprovalSeed.DisciplineAsync(dbContext, 500, null, "00500");
        var withoutStandard = PersonApprovalSeed.Approval("00107");
        withoutStandard.ApprovalDiscipline = discipline;
        dbContext.PersonApprovals.Add(withoutStandard);
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalNumberQuery>();

        var candidate = await sut.GetNextNumberCandidateAsync(discipline.Id, TestContext.Current.CancellationToken);

        candidate.ShouldBe(new PersonApprovalNumberCandidate(PersonApprovalNumberCandidateStatus.Available, "00108"));
    }

    /// <summary>
    /// 00042 lies below the minimum and is ignored, so the minimum is offered. With no maximum,
    /// 00250 leads to 00251. 00199 is the maximum, so nothing is left. A minimum above the maximum
    /// and a missing minimum each give their own status with a null number.
    /// </summary>
    [Theory]
    [InlineData(100, 199, new string[0], PersonApprovalNumberCandidateStatus.Available, "00100")]
    [InlineData(100, 199, new[] { "00042" }, PersonApprovalNumberCandidateStatus.Available, "00100")]
    [InlineData(100, null, new[] { "00250" }, PersonApprovalNumberCandidateStatus.Available, "00251")]
    [InlineData(100, 199, new[] { "00199" }, PersonApprovalNumberCandidateStatus.RangeExhausted, null)]
    [InlineData(200, 100, new string[0], PersonApprovalNumberCandidateStatus.InvalidRange, null)]
    [InlineData(null, 199, new string[0], PersonApprovalNumberCandidateStatus.MissingMinApprovalNumber, null)]
    public async Task GetNextNumberCandidateAsync_KeepsToTheDisciplinesRange(int? min, int? max, string[] numbers, PersonApprovalNumberCandidateStatus status, string? number)
    {
        await using var dbContext = TestCertContextFactory.Create();
        var discipline = await PersonApprovalSeed.DisciplineAsync(dbContext, min, max, numbers);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalNumberQuery>();

        var candidate = await sut.GetNextNumberCandidateAsync(discipline.Id, TestContext.Current.CancellationToken);

        candidate.ShouldBe(new PersonApprovalNumberCandidate(status, number));
    }

    [Fact]
    public async Task GetNextNumberCandidateAsync_UnknownDiscipline_IsNotFound()
    {
        await using var dbContext = TestCertContextFactory.Create();
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalNumberQuery>();

        var candidate = await sut.GetNextNumberCandidateAsync(42, TestContext.Current.CancellationToken);

        candidate.Status.ShouldBe(PersonApprovalNumberCandidateStatus.DisciplineNotFound);
    }

    [Fact]
    public async Task ClaimNextAsync_ClaimsTheNumberAfterTheLastApprovalOrClaim()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var discipline = await PersonApprovalSeed.DisciplineAsync(dbContext, 100, 199, "00100");
        // The manual claim on 00101 is not tied to the discipline, yet it still pushes the result
        // past 00100 to 00102.
        dbContext.PersonApprovalNumberClaims.Add(new PersonApprovalNumberClaim { Number = "00101", Origin = "Manual" });
        await dbContext.SaveChangesAsync(cancellationToken);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalNumberRegistry>();

        // The registry refuses to claim outside a transaction, as the last test shows. The call is
        // therefore wrapped in one, which is committed before the claim is read back.
        await using var transaction = await dbContext.Database.BeginTransactionAsync(cancellationToken);
        var candidate = await sut.ClaimNextAsync(discipline.Id, PersonApprovalNumberClaimOrigin.Generated, cancellationToken);
        await transaction.CommitAsync(cancellationToken);

        candidate.ShouldBe(new PersonApprovalNumberCandidate(PersonApprovalNumberCandidateStatus.Available, "00102"));
        var claim = await dbContext.PersonApprovalNumberClaims.AsNoTracking().SingleAsync(claim => claim.Number == "00102", cancellationToken);
        claim.Origin.ShouldBe("Generated");
        // ClaimedAt is stored in UTC at the moment of the claim.
        claim.ClaimedAt.ShouldBeInRange(DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
    }

    /// <summary>
    /// A one-number range offers that number. The out-of-range 00050 and 00300 and the non-numeric
    /// X-7 are ignored. In 100..101 the held 00101 exhausts the range even though 00100 is free, so
    /// gaps below the highest number are not reused. These statuses differ from the ones the
    /// candidate query returns for the same cases.
    /// </summary>
    [Theory]
    [InlineData(100, 100, new string[0], PersonApprovalNumberCandidateStatus.Available, "00100")]
    [InlineData(100, 199, new[] { "00050", "00300", "X-7" }, PersonApprovalNumberCandidateStatus.Available, "00100")]
    [InlineData(100, 101, new[] { "00101" }, PersonApprovalNumberCandidateStatus.ApprovalDisciplineRangeExhausted, null)]
    [InlineData(200, 100, new string[0], PersonApprovalNumberCandidateStatus.ApprovalDisciplineRangeInvalid, null)]
    [InlineData(null, null, new string[0], PersonApprovalNumberCandidateStatus.ApprovalDisciplineRangeIncomplete, null)]
    public async Task ClaimNextAsync_KeepsToTheDisciplinesRange_AndClaimsOnlyAnAvailableNumber(int? min, int? max, string[] numbers, PersonApprovalNumberCandidateStatus status, string? number)
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var discipline = await PersonApprovalSeed.DisciplineAsync(dbContext, min, max, numbers);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalNumberRegistry>();

        await using var transaction = await dbContext.Database.BeginTransactionAsync(cancellationToken);
        var candidate = await sut.ClaimNextAsync(discipline.Id, PersonApprovalNumberClaimOrigin.Generated, cancellationToken);

        // A claim row exists only when a number was returned. The count runs inside the still-open
        // transaction, so it sees the uncommitted insert.
        candidate.ShouldBe(new PersonApprovalNumberCandidate(status, number));
        (await dbContext.PersonApprovalNumberClaims.CountAsync(cancellationToken)).ShouldBe(candidate.Number is null ? 0 : 1);
    }

    /// <summary>
    /// ' 00300 ' is trimmed and stored as 00300. 00100 is held by an approval and 00101 by an
    /// existing claim, so both give false and no 00300 row appears.
    /// </summary>
    [Theory]
    [InlineData(" 00300 ", true)]
    [InlineData("00100", false)]
    [InlineData("00101", false)]
    public async Task TryClaimAsync_ClaimsANumberNoApprovalOrClaimHolds(string number, bool claimed)
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        await PersonApprovalSeed.DisciplineAsync(dbContext, 100, 199, "00100");
        dbContext.PersonApprovalNumberClaims.Add(new PersonApprovalNumberClaim { Number = "00101", Origin = "Generated" });
        await dbContext.SaveChangesAsync(cancellationToken);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalNumberRegistry>();

        await using var transaction = await dbContext.Database.BeginTransactionAsync(cancellationToken);
        var result = await sut.TryClaimAsync(number, PersonApprovalNumberClaimOrigin.Manual, cancellationToken);

        result.ShouldBe(claimed);
        (await dbContext.PersonApprovalNumberClaims.AnyAsync(claim => claim.Number == "00300", cancellationToken)).ShouldBe(claimed);
    }

    [Fact]
    public async Task Claims_OutsideATransaction_AreRefused()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalNumberRegistry>();

        // Without an open transaction TryClaimAsync throws InvalidOperationException instead of
        // writing.
        await Should.ThrowAsync<InvalidOperationException>(
            () => sut.TryClaimAsync("00300", PersonApprovalNumberClaimOrigin.Manual, TestContext.Current.CancellationToken));
    }
}
