/*
 * Checks the existence queries for issuer, employer, standard, approval and certified person, and
 * the query that maps an approval id to its certified person id. Each test saves a few rows so
 * that their ids are generated. It then asks once with a seeded id, expecting true or the id, and
 * once with 999, which no row has, expecting false or null.
 */
using BririNia.Application.Features.PersonApprovals;
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.PersonApprovals;

public class PersonApprovalFactsTests
{
    [Fact]
    public async Task MutationFacts_TellWhichReferencedRowsExist()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var company = new Company { Name = "Fjordbygg AS" };
        var standard = new ApprovalStandard { Name = "NS-EN ISO 9606-1" };
        var approval = PersonApprovalSeed.Approval("00100");
        dbContext.AddRange(company, standard, approval);
        // Saving generates every id the checks use, including the certified person id that the
        // approval carries afterwards.
        await dbContext.SaveChangesAsync(cancellationToken);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalMutationFacts>();

        (await sut.IssuerExistsAsync(company.Id, cancellationToken)).ShouldBeTrue();
        (await sut.EmployerExistsAsync(company.Id, cancellationToken)).ShouldBeTrue();
        (await sut.StandardExistsAsync(standard.Id, cancellationToken)).ShouldBeTrue();
        (await sut.PersonApprovalExistsAsync(approval.Id, cancellationToken)).ShouldBeTrue();
        (await sut.CertifiedPersonExistsAsync(approval.CertifiedPersonId, cancellationToken)).ShouldBeTrue();
        (await sut.IssuerExistsAsync(999, cancellationToken)).ShouldBeFalse();
        (await sut.EmployerExistsAsync(999, cancellationToken)).ShouldBeFalse();
        (await sut.StandardExistsAsync(999, cancellationToken)).ShouldBeFalse();
        (await sut.PersonApprovalExistsAsync(999, cancellationToken)).ShouldBeFalse();
        (await sut.CertifiedPersonExistsAsync(999, cancellationToken)).ShouldBeFalse();
    }

    [Fact]
    public async Task GetCertifiedPersonIdAsync_GivesTheApprovalsPerson_OrNull()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var approval = PersonApprovalSeed.Approval("00100");
        dbContext.Add(approval);
        await dbContext.SaveChangesAsync(cancellationToken);
        // The second call shows that an unknown approval gives null rather than an exception.
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalHistoryIdentityQuery>();

        (await sut.GetCertifiedPersonIdAsync(approval.Id, cancellationToken)).ShouldBe(approval.CertifiedPersonId);
        (await sut.GetCertifiedPersonIdAsync(999, cancellationToken)).ShouldBeNull();
    }
}
