/*
 * Runs create, update and delete through IEmployeeRepository on one SQLite context seeded with a
 * head of research and a group. Returned details include the group and head, and an update
 * overwrites fields the DTO leaves empty. Updating an unknown id gives null, and delete reports
 * whether a row was removed, so only the seeded employee remains.
 */
using BririNia.Application.Features.Employees;
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Employees;

public class EmployeeRepositoryTests
{
    private static CancellationToken Ct => TestContext.Current.CancellationToken;

    [Fact]
    public async Task CreateUpdateDelete_SaveTheEmployeeAndReturnItsDetails()
    {
        var dbContext = TestCertContextFactory.CreateSqlite();
        var hilde = new Employee { FirstName = "Hilde", LastName = "Lund", UserName = "hilde" };
        var group = new Group { Name = "Bygg" };
        dbContext.AddRange(hilde, group);
        await dbContext.SaveChangesAsync(Ct);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IEmployeeRepository>();

        var created = await sut.CreateEmployeeAsync(
            new EmployeeCreateUpdateDto { UserName = "per", FirstName = "Per", LastName = "Berg", GroupId = group.Id, HeadOfResearchId = hilde.Id, Email = "per@sintef.no" },
            Ct);
        var updated = await sut.UpdateEmployeeAsync(
            created.Id,
            new EmployeeCreateUpdateDto { UserName = "per.berg", FirstName = "Per", LastName = "Berg", FormerEmployee = true },
            Ct);

        (created.UserName, created.Group?.Name, created.HeadOfResearch?.UserName, created.Email).ShouldBe(("per", "Bygg", "hilde", "per@sintef.no"));
        updated.ShouldNotBeNull();
        (updated.UserName, updated.FormerEmployee, updated.HeadOfResearch, updated.Email).ShouldBe(("per.berg", (bool?)true, (EmployeeDetailsDto?)null, ""));
        (await sut.UpdateEmployeeAsync(99, new EmployeeCreateUpdateDto(), Ct)).ShouldBeNull();
        (await sut.DeleteEmployeeAsync(created.Id, Ct)).ShouldBeTrue();
        (await sut.DeleteEmployeeAsync(created.Id, Ct)).ShouldBeFalse();
        (await dbContext.Employees.Select(employee => employee.UserName).ToListAsync(Ct)).ShouldBe(["hilde"]);
    }
}
