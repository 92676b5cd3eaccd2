/*
 * Tests the person repository's create, update, delete and company move, and the PersonExistsAsync
 * check, each on a fresh context resolved through Resolve. Create and update results carry an
 * InvitationEmail. The tests expect it only when logon access is on and the e-mail is not blank;
 * for update, access must also be newly granted.
 */
using BririNia.Application.Features.Persons;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Persons;

public class PersonRepositoryTests
{
    private static CancellationToken Ct => TestContext.Current.CancellationToken;

    private static IPersonRepository Resolve(CertContext dbContext) =>
        TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonRepository>();

    /// <summary>
    /// A blank e-mail or missing logon access gives no invitation. The e-mail is stored as passed,
    /// so " " is saved unchanged on create.
    /// </summary>
    [Theory]
    [InlineData(true, "kari@fjordbygg.no", "kari@fjordbygg.no")]
    [InlineData(true, " ", null)]
    [InlineData(false, "kari@fjordbygg.no", null)]
    public async Task CreatePersonAsync_SavesThePersonAndInvitesOnlyWithLogonAccessAndEmail(bool logonAccess, string email, string? expectedInvitation)
    {
        var dbContext = TestCertContextFactory.Create();

        var result = await Resolve(dbContext).CreatePersonAsync(
            new PersonCreateDto { FirstName = "Kari", LastName = "Nordmann", Email = email, LogonAccess = logonAccess },
            Ct);

        result.InvitationEmail.ShouldBe(expectedInvitation);
        result.Value.Id.ShouldBeGreaterThan(0);
        result.Value.Name.ShouldBe("Kari Nordmann");
        (await dbContext.People.SingleAsync(Ct)).Email.ShouldBe(email);
    }

    [Theory]
    [InlineData(false, true, " kari@ny.no ", "kari@ny.no")]
    [InlineData(true, true, "kari@ny.no", null)]
    [InlineData(false, true, "  ", null)]
    [InlineData(false, false, "kari@ny.no", null)]
    public async Task UpdatePersonAsync_TrimsEmailsCopiesTheEmailToCompanyLinksAndInvitesOnNewLogonAccess(
        bool hadLogonAccess, bool logonAccess, string email, string? expectedInvitation)
    {
        var dbContext = TestCertContextFactory.Create();
        var person = new Person { FirstName = "Kari", LastName = "Nordmann", LogonAccess = hadLogonAccess };
        dbContext.AddRange(
            new CompanyPerson { Company = new Company { Name = "Fjordbygg AS" }, Person = person, Email = "old@fjordbygg.no" },
            new CompanyPerson { Company = new Company { Name = "Takgruppen AS" }, Person = person });
        await dbContext.SaveChangesAsync(Ct);

        var result = await Resolve(dbContext).UpdatePersonAsync(
            person.Id,
            new PersonUpdateDto { FirstName = "Kari", LastName = "Berg", Email = email, PrivateEmail = " ", LogonAccess = logonAccess },
            Ct);

        result.InvitationEmail.ShouldBe(expectedInvitation);
        result.Value.LastName.ShouldBe("Berg");
        // Kari has company links, so the returned details carry a CompanyId.
        result.Value.CompanyId.ShouldNotBeNull();
        var expectedEmail = string.IsNullOrWhiteSpace(email) ? null : email.Trim();
        person.Email.ShouldBe(expectedEmail);
        person.PrivateEmail.ShouldBeNull();
        (await dbContext.CompanyPeople.Select(link => link.Email).ToListAsync(Ct))
            .ShouldAllBe(linkEmail => linkEmail == (expectedEmail ?? string.Empty));
    }

    [Fact]
    public async Task UpdatePersonAsync_PersonIsGone_Throws()
    {
        // Updating id 5 on an empty context is expected to throw rather than return a result.
        await Should.ThrowAsync<InvalidOperationException>(() => Resolve(TestCertContextFactory.Create())
            .UpdatePersonAsync(5, new PersonUpdateDto(), Ct));
    }

    /// <summary>
    /// Deleting the person also removes the CompanyPerson link. A second delete finds no person and
    /// returns false.
    /// </summary>
    [Fact]
    public async Task DeletePersonAsync_RemovesThePersonAndItsCompanyLinksOnce()
    {
        var dbContext = TestCertContextFactory.CreateSqlite();
        var person = new Person { FirstName = "Kari", LastName = "Nordmann" };
        dbContext.Add(new CompanyPerson { Company = new Company { Name = "Fjordbygg AS" }, Person = person });
        await dbContext.SaveChangesAsync(Ct);
        var sut = Resolve(dbContext);

        (await sut.DeletePersonAsync(person.Id, Ct)).ShouldBeTrue();
        (await sut.DeletePersonAsync(person.Id, Ct)).ShouldBeFalse();

        (await dbContext.People.AnyAsync(Ct)).ShouldBeFalse();
        (await dbContext.CompanyPeople.AnyAsync(Ct)).ShouldBeFalse();
    }

    [Fact]
    public async Task MovePersonCompanyAsync_ReplacesTheLinkAndReturnsTheDetails()
    {
        // Under a strategy that retries, as SQL Server's does, which refuses a transaction begun outside it.
        var dbContext = TestCertContextFactory.CreateSqlite(sqlite => sqlite.ExecutionStrategy(dependencies => new SqlServerRetryingExecutionStrategy(dependencies)));
        var from = new Company { Name = "Fjordbygg AS" };
        var to = new Company { Name = "Takgruppen AS" };
        var person = new Person { FirstName = "Kari", LastName = "Nordmann", Email = "kari@fjordbygg.no" };
        // The target company is added on its own because it has no link yet; only the source
        // company is reached through Kari's link.
        dbContext.AddRange(to, new CompanyPerson { Company = from, Person = person });
        await dbContext.SaveChangesAsync(Ct);

        var result = await Resolve(dbContext).MovePersonCompanyAsync(
            person.Id,
            new MovePersonCompanyDto { FromCompanyId = from.Id, ToCompanyId = to.Id },
            Ct);

        // The move rewrites the single existing link to point at the target company and keeps the
        // link's e-mail. The returned details list only the new organisation.
        result.Outcome.ShouldBe(PersonCompanyMoveOutcome.Success);
        result.Person.ShouldNotBeNull();
        result.Person.CompanyId.ShouldBe(to.Id);
        result.Person.Organisations.Select(organisation => organisation.Name).ShouldBe(["Takgruppen AS"]);
        var link = await dbContext.CompanyPeople.AsNoTracking().SingleAsync(Ct);
        (link.CompanyId, link.Email).ShouldBe((to.Id, "kari@fjordbygg.no"));
    }

    /// <summary>
    /// Cases: person 99 does not exist; company 2 exists but has no link to Kari; company 99 does
    /// not exist.
    /// </summary>
    [Theory]
    [InlineData(99, 1, 2, PersonCompanyMoveOutcome.NotFound)]
    [InlineData(1, 2, 2, PersonCompanyMoveOutcome.FromCompanyLinkNotFound)]
    [InlineData(1, 1, 99, PersonCompanyMoveOutcome.ToCompanyNotFound)]
    public async Task MovePersonCompanyAsync_MissingPart_ReturnsItsOutcomeAndChangesNothing(
        int personId, int fromCompanyId, int toCompanyId, PersonCompanyMoveOutcome expected)
    {
        var dbContext = TestCertContextFactory.CreateSqlite();
        var person = new Person { Id = 1, FirstName = "Kari", LastName = "Nordmann" };
        // Ids are fixed so the inline cases can refer to them.
        dbContext.AddRange(new Company { Id = 2, Name = "Takgruppen AS" }, new CompanyPerson { Company = new Company { Id = 1, Name = "Fjordbygg AS" }, Person = person });
        await dbContext.SaveChangesAsync(Ct);

        var result = await Resolve(dbContext).MovePersonCompanyAsync(
            personId,
            new MovePersonCompanyDto { FromCompanyId = fromCompanyId, ToCompanyId = toCompanyId },
            Ct);

        // The result is compared by value with one built from the outcome alone. The single link
        // must still point at company 1.
        result.ShouldBe(new PersonCompanyMoveResult(expected));
        (await dbContext.CompanyPeople.AsNoTracking().SingleAsync(Ct)).CompanyId.ShouldBe(1);
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(2, false)]
    public async Task PersonExistsAsync_TellsWhetherThePersonIsThere(int id, bool expected)
    {
        var dbContext = TestCertContextFactory.Create();
        dbContext.People.Add(new Person { Id = 1, FirstName = "Kari", LastName = "Nordmann" });
        await dbContext.SaveChangesAsync(Ct);

        // PersonExistsAsync is resolved through IPersonMutationFacts, not the repository.
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonMutationFacts>();

        (await sut.PersonExistsAsync(id, Ct)).ShouldBe(expected);
    }
}
