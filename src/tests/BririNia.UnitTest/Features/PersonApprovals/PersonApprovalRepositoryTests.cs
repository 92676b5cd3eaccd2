/*
 * Checks the writes of the person approval repository. Creating saves a new certified person, a
 * contact link to the employer carrying the email, the approval itself typed as a person approval,
 * and its scope rows. Updating changes the approval, edits or replaces its person, moves the
 * contact link and swaps the scopes, with or without a transaction opened by the caller. Both
 * write methods return the saved approval as a DTO with its person, links and scopes loaded.
 */
using BririNia.Application.Features.PersonApprovals;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.PersonApprovals;

public class PersonApprovalRepositoryTests
{
    [Fact]
    public async Task CreatePersonApprovalAsync_SavesThePersonTheEmployerLinkTheApprovalAndItsScopes()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var (employer, scopes) = await SeedAsync(dbContext);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalRepository>();

        // StandardId 0 comes back as a null standard. The scope ids FCAW, MAG, MAG, 0 are reduced
        // to one row per real scope, listed by name as FCAW, MAG.
        var dto = await sut.CreatePersonApprovalAsync(new PersonApprovalCreateDto
        {
            Number = "00101",
            FirstName = "Kari",
            LastName = "Nordmann",
            BirthDate = "1980-05-17",
            Email = "kari@fjordbygg.no",
            ApprovalStatusId = 1,
            IssuerId = employer.Id,
            EmployerId = employer.Id,
            StandardId = 0,
            ScopeIds = [scopes[1].Id, scopes[0].Id, scopes[0].Id, 0]
        }, cancellationToken);

        // Name is built as the first name, a space, then the last name.
        dto.Name.ShouldBe("Kari Nordmann");
        dto.ApprovalTypeId.ShouldBe(ApprovalTypeId.PersonApproval);
        dto.IssuerId.ShouldBe(employer.Id);
        dto.StandardId.ShouldBeNull();
        dto.CertifiedPerson.ShouldNotBeNull().BirthDate.ShouldBe(new DateTime(1980, 5, 17));
        dto.CertifiedPerson.ContactForCompanies.ShouldHaveSingleItem().Email.ShouldBe("kari@fjordbygg.no");
        dto.PersonApprovalScopes.Select(scope => scope.Scope!.Name).ShouldBe(["FCAW", "MAG"]);
        // SingleAsync proves that only one approval was written, and the stored row shares the
        // DTO's person id and approval type.
        var saved = await dbContext.PersonApprovals.AsNoTracking().SingleAsync(cancellationToken);
        saved.CertifiedPersonId.ShouldBe(dto.CertifiedPersonId);
        saved.ApprovalTypeId.ShouldBe(ApprovalTypeId.PersonApproval);
    }

    /// <summary>
    /// Runs once on its own and once inside a transaction that the test opens and commits, so the
    /// update must work whether or not a transaction is already active.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task UpdatePersonApprovalAsync_UpdatesTheApprovalItsPersonLinkAndScopes(bool insideCallersTransaction)
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var (employer, scopes) = await SeedAsync(dbContext);
        var other = new Company { Name = "Kystbygg AS" };
        dbContext.Add(other);
        await dbContext.SaveChangesAsync(cancellationToken);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalRepository>();
        var created = await sut.CreatePersonApprovalAsync(new PersonApprovalCreateDto
        {
            Number = "00101", FirstName = "Kari", LastName = "Nordmann", ApprovalStatusId = 1, EmployerId = employer.Id, ScopeIds = [scopes[0].Id]
        }, cancellationToken);
        // Clearing the tracker makes the update load the approval afresh instead of editing the
        // instances the create call left tracked.
        dbContext.ChangeTracker.Clear();

        await using var transaction = insideCallersTransaction ? await dbContext.Database.BeginTransactionAsync(cancellationToken) : null;
        var updated = await sut.UpdatePersonApprovalAsync(created.Id, new PersonApprovalUpdateDto
        {
            Number = "00101",
            CertifiedPersonId = created.CertifiedPersonId,
            FirstName = "Kari",
            LastName = "Nordmann-Berg",
            Email = "kari@kystbygg.no",
            ApprovalStatusId = 2,
            StatusChangedBy = "ola",
            EmployerId = other.Id,
            MissingInvoiceInfo = true,
            ScopeIds = [scopes[1].Id]
        }, cancellationToken);
        if (transaction is not null)
        {
            await transaction.CommitAsync(cancellationToken);
        }

        updated.Name.ShouldBe("Kari Nordmann-Berg");
        updated.ApprovalStatusId.ShouldBe(2);
        // StatusDate must be set after the status changes to 2.
        updated.StatusDate.ShouldNotBeNull();
        updated.MissingInvoiceInfo.ShouldBeTrue();
        updated.CertifiedPersonId.ShouldBe(created.CertifiedPersonId);
        updated.CertifiedPerson.ShouldNotBeNull().LastName.ShouldBe("Nordmann-Berg");
        // The one contact link now points at the second company with the new email, so the old
        // link was replaced rather than kept alongside the new one.
        var link = updated.CertifiedPerson.ContactForCompanies.ShouldHaveSingleItem();
        (link.CompanyId, link.Email).ShouldBe((other.Id, "kari@kystbygg.no"));
        // The scope list is replaced, with MAG removed and FCAW added. A single certified person
        // remains because the existing one was edited, not duplicated.
        updated.PersonApprovalScopes.ShouldHaveSingleItem().Scope!.Name.ShouldBe("FCAW");
        (await dbContext.CertifiedPeople.CountAsync(cancellationToken)).ShouldBe(1);
    }

    [Fact]
    public async Task UpdatePersonApprovalAsync_WithoutACertifiedPerson_GivesTheApprovalANewPerson()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        await SeedAsync(dbContext);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalRepository>();
        var created = await sut.CreatePersonApprovalAsync(
            new PersonApprovalCreateDto { Number = "00101", FirstName = "Kari", LastName = "Nordmann", ApprovalStatusId = 1 },
            cancellationToken);

        // With no CertifiedPersonId in the update, a different person is created for the approval.
        // With no employer or email, that person gets no contact link.
        var updated = await sut.UpdatePersonApprovalAsync(
            created.Id,
            new PersonApprovalUpdateDto { Number = "00101", FirstName = "Ola", LastName = "Berg", ApprovalStatusId = 1 },
            cancellationToken);

        updated.CertifiedPersonId.ShouldNotBe(created.CertifiedPersonId);
        updated.CertifiedPerson.ShouldNotBeNull().FirstName.ShouldBe("Ola");
        updated.CertifiedPerson.ContactForCompanies.ShouldBeEmpty();
    }

    [Fact]
    public async Task UpdatePersonApprovalAsync_UnknownApproval_Throws()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        await SeedAsync(dbContext);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonApprovalRepository>();

        // An id with no approval raises InvalidOperationException instead of returning null.
        await Should.ThrowAsync<InvalidOperationException>(() => sut.UpdatePersonApprovalAsync(
            999,
            new PersonApprovalUpdateDto { Number = "00101", FirstName = "Ola", LastName = "Berg", ApprovalStatusId = 1 },
            TestContext.Current.CancellationToken));
    }

    /// <summary>
    /// Seeds the reference data, one company and two scopes in the order MAG, FCAW, so scopes[0] is
    /// MAG and scopes[1] is FCAW. It then clears the tracker and returns them with their generated
    /// ids.
    /// </summary>
    private static async Task<(Company Employer, Scopes[] Scopes)> SeedAsync(CertContext dbContext)
    {
        await PersonApprovalSeed.ReferenceDataAsync(dbContext);
        var employer = new Company { Name = "Fjordbygg AS" };
        Scopes[] scopes = [new() { Name = "MAG" }, new() { Name = "FCAW" }];
        dbContext.Add(employer);
        dbContext.AddRange(scopes);
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        dbContext.ChangeTracker.Clear();
        return (employer, scopes);
    }
}
