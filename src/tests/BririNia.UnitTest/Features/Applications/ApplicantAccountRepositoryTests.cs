/*
 * Checks how the applicant account repository ties a submission's applicant to a Person row and
 * grants a login, returning the login e-mail or null when none is granted. Each test seeds people
 * into a fresh context and resolves IApplicantAccountRepository over it; after
 * LinkProductApplicantAsync the test saves changes itself before reading People and CompanyPeople
 * back.
 */
using BririNia.Application.Features.Applications;
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;
using static BririNia.UnitTest.Features.Applications.ApplicationSeed;

namespace BririNia.UnitTest.Features.Applications;

public class ApplicantAccountRepositoryTests
{
    /// <summary>
    /// NormalizedEmail is filled as the lower-case address; LogonAccess stays false unless a case
    /// needs a person who already has a login.
    /// </summary>
    private static Person Person(int id, string email, bool logonAccess = false) =>
        new() { Id = id, FirstName = "Ola", LastName = "Holm", Email = email, NormalizedEmail = email.ToLowerInvariant(), LogonAccess = logonAccess };

    [Fact]
    public async Task LinkProductApplicantAsync_CreatesTheApplicantLinksItToTheCompanyAndGrantsTheLogin()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicantAccountRepository>();
        var submission = Submission("S-1");
        (submission.ApplicantName, submission.ApplicantEmail) = (" Kari Anne Berg ", " Kari@Takverk.example ");
        dbContext.ApplicationSubmissions.Add(submission);

        // The padded, mixed-case values set before this call show the rules: the login keeps the
        // address's case but loses the spaces, and the name is split so its last word becomes the
        // last name and the rest the first name.
        var login = await repository.LinkProductApplicantAsync(submission, 1, cancellationToken);
        await dbContext.SaveChangesAsync(cancellationToken);

        login.ShouldBe("Kari@Takverk.example");
        // SingleAsync proves exactly one Person was created, and its id is written back to the
        // submission.
        var person = await dbContext.People.SingleAsync(cancellationToken);
        (person.FirstName, person.LastName, person.LogonAccess, submission.ApplicantPersonId).ShouldBe(("Kari Anne", "Berg", true, (int?)person.Id));
        (await dbContext.CompanyPeople.SingleAsync(cancellationToken)).CompanyId.ShouldBe(1);
    }

    /// <summary>
    /// existing: person 10 has the address and no login, so it is reused, linked to company 1 and
    /// given a login. linked: person 11, already linked to company 1, is chosen over 10. has-login:
    /// person 12 already holds a login, is chosen, and no new login is returned. has-applicant: an
    /// applicant already set yields no login and no loaded Applicant. no-email: a blank address
    /// links nobody.
    /// </summary>
    [Theory]
    [InlineData("existing", 10, "ola@takverk.example")]
    [InlineData("linked", 11, "ola@takverk.example")]
    [InlineData("has-login", 12, null)]
    [InlineData("has-applicant", null, null)]
    [InlineData("no-email", null, null)]
    public async Task LinkProductApplicantAsync_OnAnExistingPersonOrApplicant(string situation, int? expectedPersonId, string? expectedLogin)
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        dbContext.People.Add(Person(10, "ola@takverk.example"));
        if (situation == "has-login") dbContext.People.Add(Person(12, "ola@takverk.example", logonAccess: true));
        if (situation == "linked")
        {
            dbContext.People.Add(Person(11, "ola@takverk.example"));
            dbContext.CompanyPeople.Add(new CompanyPerson { PersonId = 11, CompanyId = 1 });
        }
        await dbContext.SaveChangesAsync(cancellationToken);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicantAccountRepository>();
        var submission = Submission("S-1");
        submission.ApplicantEmail = situation == "no-email" ? " " : "ola@takverk.example";
        submission.ApplicantPersonId = situation == "has-applicant" ? 10 : null;

        var login = await repository.LinkProductApplicantAsync(submission, 1, cancellationToken);
        await dbContext.SaveChangesAsync(cancellationToken);

        // The link count checks that exactly one link joins the chosen person to company 1, so
        // reusing an already linked person adds no duplicate.
        login.ShouldBe(expectedLogin);
        (submission.Applicant?.Id).ShouldBe(expectedPersonId);
        (await dbContext.CompanyPeople.CountAsync(link => link.PersonId == expectedPersonId && link.CompanyId == 1, cancellationToken)).ShouldBe(expectedPersonId is null ? 0 : 1);
    }

    /// <summary>
    /// The certified person's padded address is compared with other persons' login addresses
    /// ignoring case and spaces: when person 10 holds that address with a login, no login is
    /// granted; otherwise the trimmed address comes back.
    /// </summary>
    [Theory]
    [InlineData(false, "Siv@Sveis.example")]
    [InlineData(true, null)]
    public async Task GrantCertificateHolderLoginAsync_GivesTheCertifiedPersonALoginUnlessAnotherLoginHasTheEmail(bool emailTaken, string? expectedLogin)
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        if (emailTaken) dbContext.People.Add(Person(10, "siv@sveis.example", logonAccess: true));
        dbContext.CertifiedPeople.Add(new CertifiedPerson { Id = 30, FirstName = "Siv", LastName = "Aas", Email = " Siv@Sveis.example " });
        dbContext.PersonApprovals.Add(new PersonApproval { Id = 300, Number = "S-300", Name = "Sveisesertifikat", CertifiedPersonId = 30 });
        await dbContext.SaveChangesAsync(cancellationToken);
        var repository = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicantAccountRepository>();
        var submission = Submission("S-1");

        var login = await repository.GrantCertificateHolderLoginAsync(submission, 300, cancellationToken);

        login.ShouldBe(expectedLogin);
        // The certificate's holder becomes the applicant whether or not a login is granted.
        // Nothing is saved in between, and FindAsync returns the tracked entity, so the
        // LogonAccess check sees the in-memory change. A second call grants nothing, because the
        // person now has a login or the address is still taken.
        submission.ApplicantPersonId.ShouldBe(30);
        (await dbContext.People.FindAsync([30], cancellationToken))!.LogonAccess.ShouldBe(!emailTaken);
        (await repository.GrantCertificateHolderLoginAsync(submission, 300, cancellationToken)).ShouldBeNull();
    }
}
