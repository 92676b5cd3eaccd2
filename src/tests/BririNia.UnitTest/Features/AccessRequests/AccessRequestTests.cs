/*
 * Tests IAccessRequestQuery and IAccessRequestRepository against a SQLite context. SeedAsync seeds
 * two companies, person 10 with login access linked to both, and the given requests. Request
 * builds a pending request for company 1 whose e-mail is padded with spaces, so trimming is
 * exercised. The tests cover listing by status, details with the target person's companies, and
 * approving grants that create, reuse or link a person. They also cover revoking, and a decision
 * that can be taken only once.
 */
using BririNia.Application.Features.AccessRequests;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.AccessRequests;

public class AccessRequestTests
{
    /// <summary>
    /// One decision time for every call, so DecidedAt can be compared exactly.
    /// </summary>
    private static readonly DateTime DecidedAt = new(2026, 9, 3, 10, 0, 0);

    private static async Task<CertContext> SeedAsync(params AccessRequest[] requests)
    {
        var dbContext = TestCertContextFactory.CreateSqlite();
        dbContext.Companies.AddRange(new Company { Id = 1, Name = "Takverk AS" }, new Company { Id = 2, Name = "Byggmester AS" });
        dbContext.People.Add(new Person { Id = 10, FirstName = "Ola", LastName = "Holm", Email = "ola@takverk.example", NormalizedEmail = "ola@takverk.example", LogonAccess = true });
        dbContext.CompanyPeople.AddRange(
            new CompanyPerson { PersonId = 10, CompanyId = 1, Email = "ola@takverk.example" },
            new CompanyPerson { PersonId = 10, CompanyId = 2, Email = "ola@takverk.example" });
        dbContext.AccessRequests.AddRange(requests);
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        // Clearing the tracker makes the code under test load rows from the database rather than
        // reuse the seeded instances.
        dbContext.ChangeTracker.Clear();
        return dbContext;
    }

    /// <summary>
    /// day sets SubmittedAt so that list order can be checked. targetPersonId stays null for grants
    /// of a new user.
    /// </summary>
    private static AccessRequest Request(AccessRequestKind kind, string email = "ny.bruker@takverk.example", int? targetPersonId = null, int day = 1) => new()
    {
        Id = Guid.NewGuid(),
        Kind = kind,
        Status = AccessRequestStatus.Pending,
        SubmittedAt = new DateTime(2026, 9, day),
        CompanyId = 1,
        TargetPersonId = targetPersonId,
        RequestedName = "Kari Anne Berg",
        RequestedEmail = " " + email + " ",
        RequestedPhone = "99887766",
        RequestedTitle = "Prosjektleder"
    };

    [Fact]
    public async Task ListAsync_FiltersByStatusNewestFirst_AndGetAsyncAddsTheTargetPersonsCompanies()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        // Submitted on days 1, 2 and 3, with the third rejected. Pending lists two, total three.
        var older = Request(AccessRequestKind.Revoke, targetPersonId: 10, day: 1);
        var newer = Request(AccessRequestKind.Grant, day: 2);
        var rejected = Request(AccessRequestKind.Grant, day: 3);
        rejected.Status = AccessRequestStatus.Rejected;
        await using var dbContext = await SeedAsync(older, newer, rejected);
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IAccessRequestQuery>();

        var pending = await query.ListAsync(AccessRequestStatus.Pending, cancellationToken);
        var all = await query.ListAsync(null, cancellationToken);
        var detail = await query.GetAsync(older.Id, cancellationToken);

        pending.Total.ShouldBe(2);
        // Newest first: the day-2 request comes before the day-1 one.
        pending.Items.Select(item => item.Id).ShouldBe([newer.Id, older.Id]);
        pending.Items[0].TargetPersonCompanies.ShouldBeEmpty();
        all.Total.ShouldBe(3);
        detail!.Kind.ShouldBe(AccessRequestKind.Revoke);
        detail.RequestedTitle.ShouldBe("Prosjektleder");
        // Person 10's companies are expected sorted by name, which here puts company 2 before
        // company 1.
        detail.TargetPersonCompanies.ShouldBe([new AccessRequestCompanyLinkDto(2, "Byggmester AS"), new AccessRequestCompanyLinkDto(1, "Takverk AS")]);
        (await query.GetAsync(Guid.NewGuid(), cancellationToken)).ShouldBeNull();
    }

    [Fact]
    public async Task ApproveAsync_Grant_CreatesThePersonLinksItAndReturnsTheLoginToSend()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        var request = Request(AccessRequestKind.Grant);
        await using var dbContext = await SeedAsync(request);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IAccessRequestRepository>();

        // Approver 7 with a note padded by spaces, which is expected back trimmed as "ok".
        var decision = await repository.ApproveAsync(request.Id, 7, DecidedAt, "  ok  ", cancellationToken);

        // A new person was created, so the trimmed e-mail is returned for sending a login.
        decision!.ProvisioningEmail.ShouldBe("ny.bruker@takverk.example");
        decision.Request.Status.ShouldBe(AccessRequestStatus.Approved);
        decision.Request.DecisionNote.ShouldBe("ok");
        decision.Request.DecidedByEmployeeId.ShouldBe(7);
        decision.Request.TargetPersonCompanies.ShouldBe([new AccessRequestCompanyLinkDto(1, "Takverk AS")]);
        // The requested name's last word becomes the last name and the words before it the first
        // name. The phone goes to Phone, the title to Comment, and login access is switched on.
        var person = await dbContext.People.AsNoTracking().SingleAsync(p => p.Id == decision.Request.TargetPersonId, cancellationToken);
        (person.FirstName, person.LastName, person.Phone, person.Comment, person.LogonAccess).ShouldBe(("Kari Anne", "Berg", "99887766", "Prosjektleder", true));
    }

    [Fact]
    public async Task ApproveAsync_SecondGrantForANewEmail_FindsThePersonTheFirstCreated()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        var first = Request(AccessRequestKind.Grant);
        // Same e-mail with different case. Approving it finds the person created by the first
        // approval, so no second login is sent and only two people exist.
        var second = Request(AccessRequestKind.Grant, "Ny.Bruker@takverk.example", day: 2);
        await using var dbContext = await SeedAsync(first, second);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IAccessRequestRepository>();

        var created = await repository.ApproveAsync(first.Id, 7, DecidedAt, null, cancellationToken);
        var reused = await repository.ApproveAsync(second.Id, 7, DecidedAt, null, cancellationToken);

        (reused!.Request.TargetPersonId, reused.ProvisioningEmail).ShouldBe((created!.Request.TargetPersonId, (string?)null));
        (await dbContext.People.CountAsync(cancellationToken)).ShouldBe(2);
    }

    [Fact]
    public async Task ApproveAsync_GrantToAPersonWithLogin_LinksTheExistingPersonAndSendsNoLogin()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        // A grant for the seeded person's e-mail to company 2, after that person's company 2 link
        // is removed, so approval must add the link back.
        var request = Request(AccessRequestKind.Grant, "ola@takverk.example");
        request.CompanyId = 2;
        await using var dbContext = await SeedAsync(request);
        dbContext.CompanyPeople.RemoveRange(dbContext.CompanyPeople.Where(link => link.CompanyId == 2));
        await dbContext.SaveChangesAsync(cancellationToken);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IAccessRequestRepository>();

        var decision = await repository.ApproveAsync(request.Id, 7, DecidedAt, null, cancellationToken);

        decision!.ProvisioningEmail.ShouldBeNull();
        decision.Request.TargetPersonId.ShouldBe(10);
        // The expected links are both companies, in name order. The person already had a login, so
        // no e-mail is returned and no person is added.
        decision.Request.TargetPersonCompanies.Select(link => link.CompanyId).ShouldBe([2, 1]);
        (await dbContext.People.CountAsync(cancellationToken)).ShouldBe(1);
    }

    [Fact]
    public async Task ApproveAsync_Revoke_RemovesTheCompanyLinkAndTheLogin()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        // Revoking person 10 from company 1 should leave only the company 2 link, and login access
        // should be switched off.
        var request = Request(AccessRequestKind.Revoke, targetPersonId: 10);
        await using var dbContext = await SeedAsync(request);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IAccessRequestRepository>();

        var decision = await repository.ApproveAsync(request.Id, 7, DecidedAt, null, cancellationToken);

        decision!.ProvisioningEmail.ShouldBeNull();
        decision.Request.TargetPersonCompanies.ShouldBe([new AccessRequestCompanyLinkDto(2, "Byggmester AS")]);
        (await dbContext.People.AsNoTracking().SingleAsync(cancellationToken)).LogonAccess.ShouldBeFalse();
    }

    [Fact]
    public async Task ApproveAsync_RevokeWithoutTargetPerson_Throws()
    {
        // A revoke request without a target person makes approval throw InvalidOperationException.
        var request = Request(AccessRequestKind.Revoke);
        await using var dbContext = await SeedAsync(request);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IAccessRequestRepository>();

        await Should.ThrowAsync<InvalidOperationException>(
            () => repository.ApproveAsync(request.Id, 7, DecidedAt, null, TestContext.Current.CancellationToken));
    }

    [Fact]
    public async Task RejectAsync_DecidesAPendingRequestOnce()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        var request = Request(AccessRequestKind.NameChange);
        await using var dbContext = await SeedAsync(request);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IAccessRequestRepository>();

        // The first rejection stores approver 7 and the note trimmed to "nei". The later reject by
        // approver 8 must leave the first note and DecidedAt in place. The later approve must
        // return the request still rejected with no e-mail. Unknown ids give null from both
        // methods.
        var rejected = await repository.RejectAsync(request.Id, 7, DecidedAt, " nei ", cancellationToken);
        var again = await repository.RejectAsync(request.Id, 8, DecidedAt.AddDays(1), "igjen", cancellationToken);
        var approveAfter = await repository.ApproveAsync(request.Id, 8, DecidedAt.AddDays(1), null, cancellationToken);

        (rejected!.Status, rejected.DecisionNote, rejected.DecidedByEmployeeId).ShouldBe((AccessRequestStatus.Rejected, "nei", (int?)7));
        (again!.DecisionNote, again.DecidedAt).ShouldBe(("nei", (DateTime?)DecidedAt));
        (approveAfter!.Request.Status, approveAfter.ProvisioningEmail).ShouldBe((AccessRequestStatus.Rejected, (string?)null));
        (await repository.RejectAsync(Guid.NewGuid(), 7, DecidedAt, null, cancellationToken)).ShouldBeNull();
        (await repository.ApproveAsync(Guid.NewGuid(), 7, DecidedAt, null, cancellationToken)).ShouldBeNull();
    }
}
