/*
 * Tests PersonDetailsQuery.GetPerson by building a context with TestCertContextFactory, wrapping
 * it with CreateSut and checking what the query returns. One test asks for an id when nothing has
 * been seeded and expects null. The other seeds a person linked to two companies, then checks the
 * mapped fields and the order of the organisations.
 */
using BririNia.Application.Features.Persons;
using BririNia.Domain.Model;
using BririNia.Persistence.Features.Persons;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Shouldly;

namespace BririNia.UnitTest.Features.Persons;

public class PersonDetailsQueryTests
{
    private static PersonDetailsQuery CreateSut(CertContext dbContext) => new(dbContext);

    [Fact]
    [Trait("Category", "Unit")]
    public async Task GetPerson_PersonDoesNotExist_ReturnsNull()
    {
        var dbContext = TestCertContextFactory.Create();
        var sut = CreateSut(dbContext);

        // Nothing is added to the context before this call, so id 42 matches no person.
        var result = await sut.GetPerson(42, TestContext.Current.CancellationToken);

        result.ShouldBeNull();
    }

    [Fact]
    [Trait("Category", "Unit")]
    public async Task GetPerson_PersonExists_ReturnsMappedDetailsSortedByLinkId()
    {
        var person = new Person
        {
            Id = 1,
            FirstName = "Madrona",
            LastName = "Evanson",
            Title = "Sta."
        };

        var firstCompany = new Company
        {
            Id = 7,
            Name = "ACME Corporation"
        };

        var secondCompany = new Company
        {
            Id = 8,
            Name = "Widgets & Co"
        };

        var dbContext = TestCertContextFactory.Create();
        await dbContext.People.AddAsync(person);
        await dbContext.Companies.AddRangeAsync(firstCompany, secondCompany);
        // The link with Id 2 is added before the link with Id 1, so the ascending order asserted
        // below must come from the query's sorting, not from the order of insertion.
        await dbContext.CompanyPeople.AddRangeAsync(
            new CompanyPerson
            {
                Id = 2,
                CompanyId = secondCompany.Id,
                Company = secondCompany,
                PersonId = person.Id,
                Person = person,
                Role = "Admin"
            },
            new CompanyPerson
            {
                Id = 1,
                CompanyId = firstCompany.Id,
                Company = firstCompany,
                PersonId = person.Id,
                Person = person,
                Role = "Member"
            });
        await dbContext.SaveChangesAsync();

        var sut = CreateSut(dbContext);

        var result = await sut.GetPerson(1, TestContext.Current.CancellationToken);

        result.ShouldNotBeNull();
        result.Id.ShouldBe(1);
        result.FirstName.ShouldBe("Madrona");
        result.LastName.ShouldBe("Evanson");
        // The person's Title comes back on the result as Titles.
        result.Titles.ShouldBe("Sta.");
        // The organisation ids are the link ids 1 and 2, not the company ids 7 and 8, so each
        // entry is keyed by its CompanyPerson row.
        result.Organisations.Select(organisation => organisation.Id).ShouldBe([1, 2]);
        // The names follow the link order: link 1 points at ACME Corporation and link 2 at Widgets
        // & Co.
        result.Organisations.Select(organisation => organisation.Name).ShouldBe(["ACME Corporation", "Widgets & Co"]);
    }
}
