/*
 * Tests the four relationship lookups against one seed. They return the projects an employee
 * manages, the product approvals whose control project he manages, the approvals a company holds,
 * and the approvals a person is holder contact for.
 */
using BririNia.Application.Features.Persons;
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Persons;

public class PersonRelationshipQueryTests
{
    private static CancellationToken Ct => TestContext.Current.CancellationToken;

    [Fact]
    public async Task Queries_ListTheProjectsAndApprovalsAPersonOrCompanyIsLinkedTo()
    {
        var dbContext = TestCertContextFactory.CreateSqlite();
        var seed = new ApprovalSeed();
        var manager = new Employee { FirstName = "Per", LastName = "Berg", UserName = "per" };
        var contact = new Person { FirstName = "Kari", LastName = "Nordmann" };
        var holder = new Company { Name = "Fjordbygg AS" };
        var controlProject = new Project { Number = "P2", Name = "Kontroll", ProjectManager = manager };
        // The approvals are added as 20002 before 20001, yet every expected list is in number
        // order, so the lookups are expected to sort rather than keep insertion order.
        dbContext.AddRange(
            new Project { Number = "P1", ProjectManager = manager },
            seed.ProductApproval("20002", holder: holder, controlProject: controlProject),
            seed.ProductApproval("20001", holder: holder, holderContact: contact, controlProject: controlProject),
            seed.ProductApproval("20003", holderContact: contact));
        await dbContext.SaveChangesAsync(Ct);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IPersonRelationshipQuery>();

        var projects = await sut.GetProjectsForManagerAsync(manager.Id, Ct);
        var managed = await sut.GetProductApprovalsForManagerAsync(manager.Id, Ct);
        var held = await sut.GetProductApprovalsForHolderAsync(holder.Id, Ct);
        var contactFor = await sut.GetProductApprovalsForHolderContactAsync(contact.Id, Ct);

        // The project name joins number and name with a space, leaving "P1 " when the name is
        // absent. ControlProject is true only for P2, the project the approvals point at.
        projects.Select(project => (project.Name, project.ControlProject)).ShouldBe([("P1 ", false), ("P2 Kontroll", true)]);
        // Approval names combine "TG", the number and the product name, for example "TG 20001
        // Produkt 20001". Approval 20003 has no control project, so it is missing here.
        managed.Select(approval => approval.Name).ShouldBe(["TG 20001 Produkt 20001", "TG 20002 Produkt 20002"]);
        managed.ShouldAllBe(approval => approval.Status == "Gyldig");
        held.Select(approval => approval.Name).ShouldBe(["TG 20001 Produkt 20001", "TG 20002 Produkt 20002"]);
        // Contact lookups ignore the holder: 20003 has no holder company but is still listed for
        // the contact.
        contactFor.Select(approval => approval.Name).ShouldBe(["TG 20001 Produkt 20001", "TG 20003 Produkt 20003"]);
    }
}
