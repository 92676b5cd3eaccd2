/*
 * Links a submitted application to a person record and may turn on that person's login. The
 * product path finds or creates the person by normalized email, adds a company link if missing,
 * and then tries the login grant. The certificate-holder path resolves the person through an
 * approval and then tries the same grant. Changes are only tracked on the context and never saved
 * here, so the caller must save them. Each public method returns the trimmed email only when it
 * newly grants login.
 */
using BririNia.Application.Features.Applications;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Applications;

public sealed class ApplicantAccountRepository : IApplicantAccountRepository
{
    private readonly CertContext _context;

    public ApplicantAccountRepository(CertContext context)
    {
        _context = context;
    }

    public async Task<string?> LinkProductApplicantAsync(
        ApplicationSubmission submission,
        int companyId,
        CancellationToken cancellationToken = default)
    {
        // Submissions that already have a person, or that have no email, are left untouched.
        if (submission.ApplicantPersonId.HasValue || string.IsNullOrWhiteSpace(submission.ApplicantEmail))
        {
            return null;
        }

        var person = await FindOrCreatePersonAsync(submission, companyId, cancellationToken);
        submission.Applicant = person;

        // A person created in this call still has Id 0 and cannot have a stored link, so the query
        // is skipped.
        var alreadyAssociated = person.Id != 0 && await _context.CompanyPeople.AnyAsync(
            link => link.PersonId == person.Id && link.CompanyId == companyId,
            cancellationToken);

        if (!alreadyAssociated)
        {
            // The link refers to the person object rather than its Id, so a person that has not
            // been saved yet can still be linked.
            _context.CompanyPeople.Add(new CompanyPerson
            {
                Person = person,
                CompanyId = companyId,
                Email = person.Email ?? string.Empty
            });
        }

        return await GrantLogonAccessAsync(person, cancellationToken);
    }

    public async Task<string?> GrantCertificateHolderLoginAsync(
        ApplicationSubmission submission,
        int personApprovalId,
        CancellationToken cancellationToken = default)
    {
        // SingleAsync throws if the approval or the person does not exist.
        var holderId = await _context.PersonApprovals
            .Where(approval => approval.Id == personApprovalId)
            .Select(approval => approval.CertifiedPersonId)
            .SingleAsync(cancellationToken);
        var person = await _context.People.SingleAsync(
            person => person.Id == holderId,
            cancellationToken);

        // An applicant id that is already set is kept.
        submission.ApplicantPersonId ??= person.Id;

        return await GrantLogonAccessAsync(person, cancellationToken);
    }

    private async Task<string?> GrantLogonAccessAsync(Person person, CancellationToken cancellationToken)
    {
        if (person.LogonAccess || string.IsNullOrWhiteSpace(person.Email))
        {
            return null;
        }

        var normalizedEmail = person.Email.Trim().ToLowerInvariant();
        // Login is refused when another person with the same normalized email already has it.
        var duplicateEmailExists = await _context.People.AnyAsync(
            other => other.Id != person.Id
                && other.NormalizedEmail == normalizedEmail
                && other.LogonAccess,
            cancellationToken);

        if (duplicateEmailExists)
        {
            return null;
        }

        person.LogonAccess = true;
        return person.Email.Trim();
    }

    private async Task<Person> FindOrCreatePersonAsync(
        ApplicationSubmission submission,
        int companyId,
        CancellationToken cancellationToken)
    {
        // Callers reach this only after rejecting blank emails.
        var normalizedEmail = submission.ApplicantEmail!.Trim().ToLowerInvariant();
        // A person who has login is preferred, then one already linked to this company, then the
        // lowest Id.
        var existing = await _context.People
            .Where(person => person.NormalizedEmail == normalizedEmail)
            .OrderByDescending(person => person.LogonAccess)
            .ThenByDescending(person => _context.CompanyPeople.Any(
                link => link.PersonId == person.Id && link.CompanyId == companyId))
            .ThenBy(person => person.Id)
            .FirstOrDefaultAsync(cancellationToken);

        if (existing is not null)
        {
            return existing;
        }

        var (firstName, lastName) = SplitName(submission.ApplicantName);
        var person = new Person
        {
            FirstName = firstName,
            LastName = lastName,
            Email = submission.ApplicantEmail.Trim()
        };
        _context.People.Add(person);

        return person;
    }

    /// <summary>
    /// For example, "Ola Nordmann Hansen" gives ("Ola Nordmann", "Hansen"). A single word fills
    /// both parts, and a blank name gives a fixed placeholder.
    /// </summary>
    private static (string FirstName, string LastName) SplitName(string? name)
    {
        var parts = (name ?? string.Empty).Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length switch
        {
            0 => ("Ukjent", "Ukjent"),
            1 => (parts[0], parts[0]),
            _ => (string.Join(' ', parts[..^1]), parts[^1])
        };
    }
}
