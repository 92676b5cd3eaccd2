/*
 * Handles people and their company links through one EF Core context: creating, updating and
 * deleting a person, and moving a person from one company to another. Create and update return a
 * PersonMutation with the mapped DTO and an email to send an invitation to. That email is set only
 * when logon access is on and an email exists, and on update only when access has just been
 * switched on. The move runs its reads and writes inside an execution strategy and an explicit
 * transaction and returns an outcome code. After a successful move it reloads the details
 * read-only, and each completed write is logged.
 */
using BririNia.Application.Features.Persons;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

namespace BririNia.Persistence.Features.Persons;

public sealed partial class PersonRepository : IPersonRepository
{
    private readonly CertContext _dbContext;
    private readonly ILogger<PersonRepository> _logger;

    public PersonRepository(CertContext dbContext, ILogger<PersonRepository> logger)
    {
        _dbContext = dbContext;
        _logger = logger;
    }

    public async Task<PersonMutation<PersonDto>> CreatePersonAsync(PersonCreateDto personDto, CancellationToken cancellationToken = default)
    {
        var person = PersonMapper.ToPerson(personDto);
        _dbContext.People.Add(person);
        await _dbContext.SaveChangesAsync(cancellationToken);
        // This runs after SaveChangesAsync, so the logged Id is the one EF Core assigned when
        // saving.
        LogCreatedPerson(_logger, person.Id, person.LogonAccess);

        var invitationEmail = person.LogonAccess
            && !string.IsNullOrWhiteSpace(person.Email)
                ? person.Email
                : null;

        return new PersonMutation<PersonDto>(
            PersonMapper.ToPersonDto(person),
            invitationEmail);
    }

    public async Task<PersonMutation<PersonDto>> UpdatePersonAsync(int id, PersonUpdateDto personDto, CancellationToken cancellationToken = default)
    {
        // A missing person throws InvalidOperationException instead of returning a result.
        var person = await _dbContext.People
                         .FirstOrDefaultAsync(person => person.Id == id, cancellationToken)
                     ?? throw new InvalidOperationException($"Person {id} disappeared before update.");
        // The old flag is read before mapping so the invitation check below can see a
        // false-to-true change.
        var hadLogonAccess = person.LogonAccess;
        PersonMapper.UpdatePerson(personDto, person);

        person.Email = string.IsNullOrWhiteSpace(person.Email) ? null : person.Email.Trim();
        person.PrivateEmail = string.IsNullOrWhiteSpace(person.PrivateEmail)
            ? null
            : person.PrivateEmail.Trim();
        // Every company link of the person gets a copy of the person's email, or an empty string
        // when it is null.
        var linkedCompanyEmail = person.Email ?? string.Empty;
        var companyLinks = await _dbContext.CompanyPeople
            .Where(link => link.PersonId == person.Id)
            .ToListAsync(cancellationToken);
        foreach (var companyLink in companyLinks)
        {
            companyLink.Email = linkedCompanyEmail;
        }

        // One SaveChangesAsync writes the person and all changed links together.
        await _dbContext.SaveChangesAsync(cancellationToken);
        LogUpdatedPerson(_logger, person.Id, person.LogonAccess, companyLinks.Count);

        // If access was already on before the update, no invitation email is returned even though
        // access is still on.
        var invitationEmail = person.LogonAccess
                              && !hadLogonAccess
                              && !string.IsNullOrWhiteSpace(person.Email)
            ? person.Email
            : null;

        return new PersonMutation<PersonDto>(
            PersonMapper.ToPersonDto(person, companyLinks),
            invitationEmail);
    }

    public async Task<bool> DeletePersonAsync(int id, CancellationToken cancellationToken = default)
    {
        var person = await _dbContext.People
            .FirstOrDefaultAsync(person => person.Id == id, cancellationToken);
        // Returns false for an unknown id and true once the person is removed.
        if (person == null)
        {
            return false;
        }

        _dbContext.People.Remove(person);
        await _dbContext.SaveChangesAsync(cancellationToken);
        LogDeletedPerson(_logger, id);
        return true;
    }

    public Task<PersonCompanyMoveResult> MovePersonCompanyAsync(
        int id,
        MovePersonCompanyDto moveDto,
        CancellationToken cancellationToken) =>
        _dbContext.Database.CreateExecutionStrategy().ExecuteAsync(() => MovePersonCompanyCoreAsync(id, moveDto, cancellationToken));

    private async Task<PersonCompanyMoveResult> MovePersonCompanyCoreAsync(
        int id,
        MovePersonCompanyDto moveDto,
        CancellationToken cancellationToken)
    {
        // Every early return below disposes the transaction without committing, so nothing from
        // that call is saved.
        await using var transaction = await _dbContext.Database.BeginTransactionAsync(cancellationToken);
        var person = await _dbContext.People
            .FirstOrDefaultAsync(candidate => candidate.Id == id, cancellationToken);
        if (person is null)
        {
            return new PersonCompanyMoveResult(PersonCompanyMoveOutcome.NotFound);
        }

        var companyLinks = await _dbContext.CompanyPeople
            .Where(link => link.PersonId == person.Id)
            .ToListAsync(cancellationToken);
        // Accessing .Value on a null FromCompanyId or ToCompanyId throws
        // InvalidOperationException.
        var fromCompanyId = moveDto.FromCompanyId!.Value;
        var fromCompanyLink = companyLinks.FirstOrDefault(link => link.CompanyId == fromCompanyId);
        if (fromCompanyLink is null)
        {
            return new PersonCompanyMoveResult(PersonCompanyMoveOutcome.FromCompanyLinkNotFound);
        }

        var toCompanyId = moveDto.ToCompanyId!.Value;
        var targetCompanyExists = await _dbContext.Companies
            .AnyAsync(company => company.Id == toCompanyId, cancellationToken);
        if (!targetCompanyExists)
        {
            return new PersonCompanyMoveResult(PersonCompanyMoveOutcome.ToCompanyNotFound);
        }

        // A new link is added only if the person is not already linked to the target; with links
        // to companies 1 and 2, moving from 1 to 2 just removes the link to 1.
        if (companyLinks.FirstOrDefault(link => link.CompanyId == toCompanyId) is null)
        {
            _dbContext.CompanyPeople.Add(new CompanyPerson
            {
                CompanyId = toCompanyId,
                PersonId = person.Id,
                Email = person.Email ?? string.Empty
            });
        }

        _dbContext.CompanyPeople.Remove(fromCompanyLink);
        await _dbContext.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);
        LogMovedPersonFromCompanyToCompany(_logger, person.Id, fromCompanyId, toCompanyId);

        // Details are read after commit with no tracking and may be null if the person is gone by
        // then.
        var details = await GetPersonDetailsAsync(id, cancellationToken);
        return new PersonCompanyMoveResult(PersonCompanyMoveOutcome.Success, details);
    }

    private async Task<PersonDetailsDto?> GetPersonDetailsAsync(int id, CancellationToken cancellationToken)
    {
        // Reloads the person plus company links with their companies, ordered by link id, for the
        // move result.
        var person = await _dbContext.People
            .AsNoTracking()
            .SingleOrDefaultAsync(
                candidate => candidate.Id == id,
                cancellationToken);
        if (person == null)
        {
            return null;
        }

        var companyLinks = await _dbContext.CompanyPeople
            .AsNoTracking()
            .Include(link => link.Company)
            .Where(link => link.PersonId == id)
            .OrderBy(link => link.Id)
            .ToListAsync(cancellationToken);

        return PersonMapper.ToPersonDetailsDto(person, companyLinks);
    }

    /// <summary>
    /// Source-generated logging methods, all at Information level, with event ids 2037 to 2040 for
    /// create, update, move and delete.
    /// </summary>
    [LoggerMessage(
        EventId = 2037,
        Level = LogLevel.Information,
        Message = "Created person {PersonId}. LogonAccess={LogonAccess}")]
    private static partial void LogCreatedPerson(ILogger logger, int personId, bool logonAccess);

    [LoggerMessage(
        EventId = 2038,
        Level = LogLevel.Information,
        Message = "Updated person {PersonId}. LogonAccess={LogonAccess}, CompanyCount={CompanyCount}")]
    private static partial void LogUpdatedPerson(ILogger logger, int personId, bool logonAccess, int companyCount);

    [LoggerMessage(
        EventId = 2039,
        Level = LogLevel.Information,
        Message = "Moved person {PersonId} from company {FromCompanyId} to company {ToCompanyId}")]
    private static partial void LogMovedPersonFromCompanyToCompany(ILogger logger, int personId, int fromCompanyId, int toCompanyId);

    [LoggerMessage(
        EventId = 2040,
        Level = LogLevel.Information,
        Message = "Deleted person {PersonId}")]
    private static partial void LogDeletedPerson(ILogger logger, int personId);
}
