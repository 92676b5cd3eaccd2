/*
 * Exercises the two read queries over person approvals. The details query must load one approval
 * by id together with its person, the person's company links, employer, standard, level,
 * discipline id and scopes, and must return null for an unknown id. The notification query must
 * pick valid approvals whose valid-to or missing-invoice date falls on a given day, optionally
 * narrowed to one discipline. Both tests seed the shared reference data first and resolve the
 * query from the test service provider over the same context.
 */
using BririNia.Application.Features.PersonApprovals;
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.PersonApprovals;

public class PersonApprovalDetailsTests
{
    [Fact]
    public async Task GetPersonApprovalAsync_ReturnsTheApprovalWithItsPersonEmployerStandardAndScopes()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        await PersonApprovalSeed.ReferenceDataAsync(dbContext);
        var employer = new Company { Name = "Fjordbygg AS" };
        var person = new CertifiedPerson { FirstName = "Kari", LastName = "Nordmann", City = "Bergen" };
        var discipline = new ApprovalDiscipline { Name = "Sveising" };
        var approval = PersonApprovalSeed.Approval("00101", person, new ApprovalStandard { Name = "ISO 9606-1", ApprovalDiscipline = discipline });
        approval.Employer = employer;
        approval.Level = new ApprovalLevel { Level = "2" };
        var mag = new Scopes { Name = "MAG" };
        var fcaw = new Scopes { Name = "FCAW" };
        dbContext.AddRange(approval, mag, fcaw, new CompanyPerson { Company = employer, Person = person, Email = "kari@fjordbygg.no" });
        // The first save generates the approval and scope ids that the join rows below need.
        await dbContext.SaveChangesAsync(cancellationToken);
        dbContext.PersonApprovalScopes.AddRange(
            new PersonApprovalScope { PersonApprovalId = approval.Id, ScopeId = mag.Id },
            new PersonApprovalScope { PersonApprovalId = approval.Id, ScopeId = fcaw.Id });
        await dbContext.SaveChangesAsync(cancellationToken);
        // Clearing the tracker forces the query to load the graph from the store, so a missing
        // include would show up as a null navigation instead of being filled from tracked
        // entities.
        dbContext.ChangeTracker.Clear();
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalDetailsQuery>();

        var dto = await sut.GetPersonApprovalAsync(approval.Id, cancellationToken);
        var missing = await sut.GetPersonApprovalAsync(999, cancellationToken);

        missing.ShouldBeNull();
        dto.ShouldNotBeNull();
        dto.Number.ShouldBe("00101");
        dto.CertifiedPerson.ShouldNotBeNull().City.ShouldBe("Bergen");
        dto.CertifiedPerson.Company.ShouldNotBeNull().Name.ShouldBe("Fjordbygg AS");
        dto.CertifiedPerson.ContactForCompanies.ShouldHaveSingleItem().Email.ShouldBe("kari@fjordbygg.no");
        dto.Employer.ShouldNotBeNull().Name.ShouldBe("Fjordbygg AS");
        dto.Standard.ShouldNotBeNull().Name.ShouldBe("ISO 9606-1");
        dto.Level.ShouldNotBeNull().Level.ShouldBe("2");
        dto.ApprovalDisciplineId.ShouldBe(discipline.Id);
        // The scopes were added as MAG then FCAW but come back as FCAW, MAG, so the result is
        // ordered by scope name.
        dto.PersonApprovalScopes.Select(scope => scope.Scope!.Name).ShouldBe(["FCAW", "MAG"]);
    }

    /// <summary>
    /// Traces: with no discipline, 00101 and 00102 are due at noon on the day and are returned,
    /// while the status-2 approval and the one due the next day drop out. 'own' keeps 00102, whose
    /// discipline is set directly, and 'standard' keeps 00101, whose discipline comes through its
    /// standard. The missing-invoice query keeps only 00103, flagged at nine on the day.
    /// </summary>
    [Theory]
    [InlineData(false, null, "00101 00102")]
    [InlineData(false, "own", "00102")]
    [InlineData(false, "standard", "00101")]
    [InlineData(true, null, "00103")]
    public async Task NotificationQuery_ReturnsTheValidApprovalsDueThatDay_InTheDiscipline(bool missingInvoice, string? discipline, string expected)
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        await PersonApprovalSeed.ReferenceDataAsync(dbContext);
        var day = new DateTime(2026, 6, 30);
        var own = new ApprovalDiscipline { Name = "NDT" };
        var byStandard = new ApprovalDiscipline { Name = "Sveising" };
        var first = PersonApprovalSeed.Approval("00101", standard: new ApprovalStandard { Name = "ISO 9606-1", ApprovalDiscipline = byStandard });
        var second = PersonApprovalSeed.Approval("00102");
        second.ApprovalDiscipline = own;
        var third = PersonApprovalSeed.Approval("00103");
        third.MissingInvoiceInfo = true;
        third.MissingInvoiceInfoDate = day.AddHours(9);
        var invalid = PersonApprovalSeed.Approval("00104", statusId: 2);
        var later = PersonApprovalSeed.Approval("00105");
        first.ValidToDate = second.ValidToDate = invalid.ValidToDate = day.AddHours(12);
        later.ValidToDate = day.AddDays(1);
        dbContext.AddRange(first, second, third, invalid, later);
        await dbContext.SaveChangesAsync(cancellationToken);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalNotificationQuery>();
        // The ids are read after the save, once the disciplines have been stored through the
        // approvals and the standard that refer to them.
        int? disciplineId = discipline switch { "own" => own.Id, "standard" => byStandard.Id, _ => null };

        var approvals = missingInvoice
            ? await sut.GetPersonApprovalsWithMissingInvoiceAsync(day, disciplineId, cancellationToken)
            : await sut.GetPersonApprovalsByValidToDateAsync(day, disciplineId, cancellationToken);

        string.Join(" ", approvals.Select(approval => approval.Number).Order()).ShouldBe(expected);
        // Each returned approval must have its person and status loaded, not just their ids.
        approvals.ShouldAllBe(approval => approval.CertifiedPerson!.FirstName == "Kari" && approval.ApprovalStatus!.Name == "Gyldig");
    }
}
