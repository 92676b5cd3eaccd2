/*
 * Checks two read-only lookups used by application workflows: the workflow reference query and the
 * person application reference query. Each test seeds the staff from SeedEmployeesAsync plus its
 * own rows, saves, resolves the query over the same context, and then asserts found and not-found
 * answers side by side.
 */
using BririNia.Application.Features.Applications;
using BririNia.Application.Features.Applications.PersonApplications;
using BririNia.Application.Features.Applications.Workflow;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;
using static BririNia.UnitTest.Features.Applications.ApplicationSeed;

namespace BririNia.UnitTest.Features.Applications;

public class ApplicationReferenceQueryTests
{
    [Fact]
    public async Task WorkflowReferenceQuery_ReadsCompaniesSicEmployeesApprovalsAndResearchLeaders()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        await SeedEmployeesAsync(dbContext);
        dbContext.Companies.Add(new Company { Id = 7, Name = "Takverk AS" });
        // Approval 100 is held by company 7, so GetApprovalAsync returns its id, type and holder
        // together, and null for the id 101 that was never stored.
        dbContext.ProductApprovals.Add(new ProductApproval { Id = 100, Number = "100", Name = "Takelement", ApprovalTypeId = ApprovalTypeId.TechnicalApproval, HolderId = 7 });
        await dbContext.SaveChangesAsync(cancellationToken);
        // Employee 1 is an active SIC member; employee 3 holds the SIC role but has left, and
        // employee 2 is only a research leader, so neither counts as active SIC. The leader list
        // drops 3 (left) and 4 (no e-mail) and puts 5 before 2, which matches last-name order
        // rather than id order.
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationWorkflowReferenceQuery>();

        (await query.CompanyExistsAsync(7, cancellationToken)).ShouldBeTrue();
        (await query.CompanyExistsAsync(8, cancellationToken)).ShouldBeFalse();
        (await query.IsActiveSicAsync(1, cancellationToken)).ShouldBeTrue();
        (await query.IsActiveSicAsync(3, cancellationToken)).ShouldBeFalse();
        (await query.IsActiveSicAsync(2, cancellationToken)).ShouldBeFalse();
        (await query.GetApprovalAsync(100, cancellationToken)).ShouldBe(new ApplicationApprovalReference(100, ApprovalTypeId.TechnicalApproval, 7));
        (await query.GetApprovalAsync(101, cancellationToken)).ShouldBeNull();
        (await query.ResearchLeadersAsync(cancellationToken)).ShouldBe([
            new EligibleApplicationResearchLeader(5, "Dag Aas", "dag@sic.example"),
            new EligibleApplicationResearchLeader(2, "Are Berg", "are@sic.example")]);
    }

    [Fact]
    public async Task PersonApplicationReferenceQuery_ResolvesDisciplinesStandardsScopesCountriesAndPeople()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        // Standard 40 belongs to discipline 4, as do scopes 41 and 43, while 42 belongs to 5 and
        // 44 does not exist, so counting [41, 42, 43, 44] in discipline 4 gives 2 and an empty
        // list gives 0.
        await SeedEmployeesAsync(dbContext);
        dbContext.ApprovalDisciplines.AddRange(new ApprovalDiscipline { Id = 4, Name = "Sveising" }, new ApprovalDiscipline { Id = 5, Name = "Maling" });
        dbContext.ApprovalStandards.Add(new ApprovalStandard { Id = 40, Name = "NS-EN 9606", ApprovalDisciplineId = 4 });
        dbContext.Scopes.AddRange(new Scopes { Id = 41, Name = "Stål", ApprovalDisciplineId = 4 }, new Scopes { Id = 42, Name = "Tre", ApprovalDisciplineId = 5 }, new Scopes { Id = 43, Name = "Rør", ApprovalDisciplineId = 4 });
        dbContext.Countries.Add(new Country { Id = 47, Name = "Norge", Code = "NO" });
        dbContext.CertifiedPeople.Add(new CertifiedPerson { Id = 30, FirstName = "Siv", LastName = "Aas" });
        // Certificate 300 names discipline 5 itself, so it reports 5 even though its standard sits
        // in discipline 4; certificate 301 names none and falls back to its standard's discipline,
        // 4.
        dbContext.PersonApprovals.AddRange(
            new PersonApproval { Id = 300, Number = "300", Name = "Med fag", CertifiedPersonId = 30, ApprovalDisciplineId = 5, StandardId = 40 },
            new PersonApproval { Id = 301, Number = "301", Name = "Fag fra standard", CertifiedPersonId = 30, StandardId = 40 });
        await dbContext.SaveChangesAsync(cancellationToken);
        // Discipline names are trimmed before matching, and a blank name matches nothing. Employee
        // 1 is no certified person, so FindCertifiedPersonAsync(1) yields null while
        // GetEmployeeDisplayNameAsync(1) joins first and last name with a space.
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApplicationReferenceQuery>();

        (await query.ResolveDisciplineAsync(" Sveising ", cancellationToken)).ShouldBe(new PersonApplicationDisciplineReference(4, "Sveising"));
        (await query.ResolveDisciplineAsync("Elektro", cancellationToken)).ShouldBeNull();
        (await query.ResolveDisciplineAsync(" ", cancellationToken)).ShouldBeNull();
        (await query.StandardBelongsToDisciplineAsync(40, 4, cancellationToken)).ShouldBeTrue();
        (await query.StandardBelongsToDisciplineAsync(40, 5, cancellationToken)).ShouldBeFalse();
        (await query.CountScopesInDisciplineAsync([41, 42, 43, 44], 4, cancellationToken)).ShouldBe(2);
        (await query.CountScopesInDisciplineAsync([], 4, cancellationToken)).ShouldBe(0);
        (await query.CountryExistsAsync(47, cancellationToken)).ShouldBeTrue();
        (await query.CountryExistsAsync(46, cancellationToken)).ShouldBeFalse();
        (await query.FindPersonCertificateAsync(300, cancellationToken)).ShouldBe(new PersonApplicationExistingCertificate(300, 5));
        (await query.FindPersonCertificateAsync(301, cancellationToken)).ShouldBe(new PersonApplicationExistingCertificate(301, 4));
        (await query.FindPersonCertificateAsync(302, cancellationToken)).ShouldBeNull();
        (await query.GetEmployeeDisplayNameAsync(1, cancellationToken)).ShouldBe("Siri Sande");
        (await query.GetEmployeeDisplayNameAsync(99, cancellationToken)).ShouldBeNull();
        (await query.FindCertifiedPersonAsync(30, cancellationToken)).ShouldBe(new PersonApplicationCertifiedPersonReference(30, "Siv", "Aas"));
        (await query.FindCertifiedPersonAsync(1, cancellationToken)).ShouldBeNull();
    }
}
