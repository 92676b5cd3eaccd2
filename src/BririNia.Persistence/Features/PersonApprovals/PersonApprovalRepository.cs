/*
 * Creates and updates a person approval together with its certified person, that person's company
 * link and the approval's scope links, using EF Core inside a database transaction. Both public
 * methods run under the context's execution strategy, write through one shared change tracker,
 * then reload the approval without tracking and map it with its company links and name-sorted
 * scopes into a DTO. Helper steps only stage most changes, and a later SaveChangesAsync writes
 * them. A new certified person is saved at once so its generated id exists before the company link
 * and approval refer to it.
 */
using BririNia.Application.Features.PersonApprovals;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BririNia.Persistence.Features.PersonApprovals;

public sealed partial class PersonApprovalRepository(
    CertContext dbContext,
    Microsoft.Extensions.Logging.ILogger<PersonApprovalRepository> logger
) : IPersonApprovalRepository
{
    private readonly CertContext _dbContext = dbContext;
    private readonly Microsoft.Extensions.Logging.ILogger<PersonApprovalRepository> _logger = logger;

    public async Task<PersonApprovalDto> CreatePersonApprovalAsync(PersonApprovalCreateDto personApprovalDto, CancellationToken cancellationToken = default)
    {
        // A user-opened transaction under a retrying strategy must run inside
        // strategy.ExecuteAsync, which replays the whole delegate as one unit on a transient
        // failure.
        var strategy = _dbContext.Database.CreateExecutionStrategy();

        return await strategy.ExecuteAsync(async () =>
        {
            // The transaction covers both the early save of the certified person and the later
            // save, so disposing it uncommitted after a failure also rolls back the new person.
            await using var transaction = await _dbContext.Database.BeginTransactionAsync(cancellationToken);

            var certifiedPerson = await HandleCertifiedPersonCreation(personApprovalDto, cancellationToken);
            // certifiedPerson.Id is only valid here because HandleCertifiedPersonCreation has
            // already saved the person.
            var personApproval = HandlePersonApprovalCreation(personApprovalDto, certifiedPerson.Id);
            // The scope links point at the approval through its navigation, so EF assigns their
            // foreign key when the approval's generated id arrives at the next save.
            HandlePersonApprovalScopesCreation(personApprovalDto, personApproval);
            await _dbContext.SaveChangesAsync(cancellationToken);

            await transaction.CommitAsync(cancellationToken);

            // The reload runs after commit and without tracking, so the DTO is built from stored
            // rows with their navigations rather than from the entities just added.
            var reloadedPersonApproval = await ReloadPersonApprovalAsync(personApproval.Id, cancellationToken);
            if (reloadedPersonApproval is null)
            {
                throw new InvalidOperationException($"PersonApproval with id {personApproval.Id} not found after create.");
            }

            // ScopeCount is the raw DTO count before normalization: for ScopeIds [3, 3, 0] it logs
            // 3, although only one link is stored.
            LogCreatedPersonApprovalForCertifiedPerson(
                _logger,
                personApproval.Id,
                certifiedPerson.Id,
                personApproval.IssuerId,
                personApprovalDto.EmployerId,
                personApprovalDto.ScopeIds?.Count ?? 0);

            var companyLinks = await LoadCompanyLinksForPersonAsync(reloadedPersonApproval.CertifiedPersonId, cancellationToken);
            var scopes = await LoadScopesForApprovalAsync(reloadedPersonApproval.Id, cancellationToken);

            return PersonApprovalMapper.ToPersonApprovalDto(reloadedPersonApproval, companyLinks, scopes);
        });
    }

    public async Task<PersonApprovalDto> UpdatePersonApprovalAsync(int personApprovalId, PersonApprovalUpdateDto personApprovalDto, CancellationToken cancellationToken = default)
    {
        // If a caller already opened a transaction, re-entering this repository
        // must not open a second nested transaction.
        if (_dbContext.Database.CurrentTransaction is not null)
        {
            // The outer transaction is joined here, so committing or rolling back is left to the
            // caller.
            return await UpdatePersonApprovalCoreAsync(personApprovalId, personApprovalDto, cancellationToken);
        }

        var strategy = _dbContext.Database.CreateExecutionStrategy();

        return await strategy.ExecuteAsync(async () =>
        {
            await using var transaction = await _dbContext.Database.BeginTransactionAsync(cancellationToken);
            // Commit happens only after the core step has saved, reloaded and mapped, so an
            // exception in any of them leaves the transaction uncommitted.
            var output = await UpdatePersonApprovalCoreAsync(personApprovalId, personApprovalDto, cancellationToken);
            await transaction.CommitAsync(cancellationToken);
            return output;
        });
    }

    private async Task<PersonApprovalDto> UpdatePersonApprovalCoreAsync(int personApprovalId, PersonApprovalUpdateDto personApprovalDto, CancellationToken cancellationToken)
    {
        // Depending on whether the DTO carries a CertifiedPersonId, this either inserts and saves
        // a new person or edits a tracked existing one.
        var certifiedPerson = await HandleCertifiedPersonUpdate(personApprovalDto, cancellationToken);
        var personApproval = await HandlePersonApprovalUpdate(personApprovalId, personApprovalDto, certifiedPerson.Id, cancellationToken);
        await HandlePersonApprovalScopesUpdate(personApprovalDto, personApproval.Id, cancellationToken);
        // This single save writes the tracked approval edits, the scope additions and removals,
        // the edits to an existing person and any company link changes.
        await _dbContext.SaveChangesAsync(cancellationToken);

        // The reload runs inside the still-open transaction, so it sees the rows just saved before
        // they are committed.
        var reloadedPersonApproval = await ReloadPersonApprovalAsync(personApproval.Id, cancellationToken);
        if (reloadedPersonApproval is null)
        {
            throw new InvalidOperationException($"PersonApproval with id {personApproval.Id} not found after update.");
        }

        LogUpdatedPersonApprovalForCertifiedPerson(
            _logger,
            reloadedPersonApproval.Id,
            certifiedPerson.Id,
            reloadedPersonApproval.IssuerId,
            personApprovalDto.EmployerId,
            personApprovalDto.ScopeIds?.Count ?? 0);

        var companyLinks = await LoadCompanyLinksForPersonAsync(reloadedPersonApproval.CertifiedPersonId, cancellationToken);
        var scopes = await LoadScopesForApprovalAsync(reloadedPersonApproval.Id, cancellationToken);

        return PersonApprovalMapper.ToPersonApprovalDto(reloadedPersonApproval, companyLinks, scopes);
    }

    /// <summary>
    /// The person is saved immediately so its database-generated Id can be used for the company
    /// link and the approval.
    /// </summary>
    private async Task<CertifiedPerson> HandleCertifiedPersonCreation(PersonApprovalCreateDto dto, CancellationToken cancellationToken)
    {
        var certifiedPerson = PersonApprovalMapper.ToCertifiedPerson(dto);
        _dbContext.CertifiedPeople.Add(certifiedPerson);

        await _dbContext.SaveChangesAsync(cancellationToken);
        // The link is only staged here and is written by the save in CreatePersonApprovalAsync.
        await ReplaceCompanyPersonRelationsAsync(certifiedPerson.Id, dto.EmployerId, dto.Email, cancellationToken);

        return certifiedPerson;
    }

    private PersonApproval HandlePersonApprovalCreation(PersonApprovalCreateDto dto, int certifiedPersonId)
    {
        var personApproval = PersonApprovalMapper.ToPersonApproval(dto);
        personApproval.CertifiedPersonId = certifiedPersonId;
        // Person approvals are always PersonApproval approvals; ensure denormalized type/issuer are populated.
        personApproval.ApprovalTypeId = ApprovalTypeId.PersonApproval;
        personApproval.IssuerId = dto.IssuerId;
        // A null or non-positive StandardId is stored as null, so 0 becomes no standard.
        personApproval.StandardId = dto.StandardId is > 0 ? dto.StandardId : null;

        _dbContext.PersonApprovals.Add(personApproval);
        return personApproval;
    }

    private void HandlePersonApprovalScopesCreation(PersonApprovalCreateDto dto, PersonApproval personApproval)
    {
        _dbContext.PersonApprovalScopes.AddRange(CreateScopeLinks(personApproval, dto.ScopeIds));
    }

    /// <summary>
    /// Select is lazy, and AddRange enumerates it. PersonApprovalId copies whatever Id the unsaved
    /// approval has at this moment, while the PersonApproval navigation lets EF fill in the real
    /// key on save.
    /// </summary>
    private static IEnumerable<PersonApprovalScope> CreateScopeLinks(PersonApproval personApproval, IEnumerable<int>? scopeIds)
    {
        return NormalizeScopeIds(scopeIds)
            .Select(scopeId => new PersonApprovalScope
            {
                ScopeId = scopeId,
                PersonApproval = personApproval,
                PersonApprovalId = personApproval.Id
            });
    }

    /// <summary>
    /// Drops non-positive ids and duplicates while keeping first-seen order: [5, -1, 5, 7] becomes
    /// [5, 7], and null becomes an empty list.
    /// </summary>
    private static List<int> NormalizeScopeIds(IEnumerable<int>? scopeIds)
    {
        return scopeIds?.Where(scopeId => scopeId > 0).Distinct().ToList() ?? [];
    }

    private async Task<CertifiedPerson> HandleCertifiedPersonUpdate(PersonApprovalUpdateDto dto, CancellationToken cancellationToken)
    {
        if (dto.CertifiedPersonId == null)
        {
            return await CreateNewCertifiedPerson(dto, cancellationToken);
        }
        else
        {
            return await UpdateExistingCertifiedPerson(dto, cancellationToken);
        }
    }

    private async Task<CertifiedPerson> CreateNewCertifiedPerson(PersonApprovalUpdateDto dto, CancellationToken cancellationToken)
    {
        var newCertifiedPerson = PersonApprovalMapper.ToCertifiedPerson(dto);
        _dbContext.CertifiedPeople.Add(newCertifiedPerson);

        // This save runs inside the caller's transaction, so it also writes any approval or scope
        // changes already staged at that point.
        await _dbContext.SaveChangesAsync(cancellationToken);
        await ReplaceCompanyPersonRelationsAsync(newCertifiedPerson.Id, dto.EmployerId, newCertifiedPerson.Email, cancellationToken);

        return newCertifiedPerson;
    }

    private async Task<CertifiedPerson> UpdateExistingCertifiedPerson(PersonApprovalUpdateDto dto, CancellationToken cancellationToken)
    {
        // The query is tracked, so the mapper's edits below are written by the caller's later
        // SaveChangesAsync. The `!` holds because this path is only taken when CertifiedPersonId
        // is non-null.
        var certifiedPersonToUpdate = await _dbContext.CertifiedPeople.FirstOrDefaultAsync(cp => cp.Id == dto.CertifiedPersonId!.Value, cancellationToken);
        if (certifiedPersonToUpdate == null)
        {
            throw new InvalidOperationException($"CertifiedPerson with id {dto.CertifiedPersonId.GetValueOrDefault()} not found for update.");
        }

        PersonApprovalMapper.UpdateCertifiedPerson(dto, certifiedPersonToUpdate);
        await ReplaceCompanyPersonRelationsAsync(
            certifiedPersonToUpdate.Id,
            dto.EmployerId,
            certifiedPersonToUpdate.Email,
            cancellationToken);

        return certifiedPersonToUpdate;
    }

    /// <summary>
    /// A null employer deletes every link of the person. Otherwise, the first link returned is
    /// rewritten to the new company and email, and any further links stay as they are. With no
    /// links, one is added. All changes are only staged.
    /// </summary>
    private async Task ReplaceCompanyPersonRelationsAsync(int personId, int? employerId, string? email, CancellationToken cancellationToken)
    {
        var existingLinks = await _dbContext.CompanyPeople
            .Where(companyPerson => companyPerson.PersonId == personId)
            .ToListAsync(cancellationToken);

        if (employerId is null)
        {
            _dbContext.CompanyPeople.RemoveRange(existingLinks);
            return;
        }

        var primaryLink = existingLinks.FirstOrDefault();
        if (primaryLink is null)
        {
            _dbContext.CompanyPeople.Add(new CompanyPerson
            {
                PersonId = personId,
                CompanyId = employerId.Value,
                Email = email ?? string.Empty
            });
            return;
        }

        primaryLink.CompanyId = employerId.Value;
        primaryLink.Email = email ?? string.Empty;
    }

    private async Task<PersonApproval> HandlePersonApprovalUpdate(int personApprovalId, PersonApprovalUpdateDto dto, int certifiedPersonId, CancellationToken cancellationToken)
    {
        // Loaded with tracking so the mapper's changes and the overrides below are saved by
        // UpdatePersonApprovalCoreAsync.
        var personApprovalToUpdate = await _dbContext.PersonApprovals
            .Include(pa => pa.CertifiedPerson)
            .FirstOrDefaultAsync(pa => pa.Id == personApprovalId, cancellationToken);

        if (personApprovalToUpdate == null)
        {
            throw new InvalidOperationException($"PersonApproval with id {personApprovalId} not found after preflight validation.");
        }

        PersonApprovalMapper.UpdatePersonApproval(dto, personApprovalToUpdate);
        // The approval may be re-pointed to a different certified person, including one just
        // created because the DTO had no CertifiedPersonId.
        personApprovalToUpdate.CertifiedPersonId = certifiedPersonId;
        // Person approvals are always PersonApproval approvals; ensure denormalized type/issuer are populated.
        personApprovalToUpdate.ApprovalTypeId = ApprovalTypeId.PersonApproval;
        personApprovalToUpdate.IssuerId = dto.IssuerId;
        // With a nullable StandardId, a null compares as not greater than 0, so null and
        // non-positive values both become null.
        personApprovalToUpdate.StandardId = dto.StandardId > 0 ? dto.StandardId : null;

        return personApprovalToUpdate;
    }

    private async Task HandlePersonApprovalScopesUpdate(PersonApprovalUpdateDto dto, int personApprovalId, CancellationToken cancellationToken)
    {
        var existingScopes = await _dbContext.PersonApprovalScopes
            .Where(pas => pas.PersonApprovalId == personApprovalId)
            .ToListAsync(cancellationToken);

        // ReplaceScopes decides from the existing links and the requested ids which links to drop
        // and which to add, and this method only applies those two lists to the change tracker.
        var scopeChange = PersonApproval.ReplaceScopes(personApprovalId, existingScopes, dto.ScopeIds);
        if (scopeChange.Removed.Count > 0)
        {
            _dbContext.PersonApprovalScopes.RemoveRange(scopeChange.Removed);
        }

        if (scopeChange.Added.Count > 0)
        {
            _dbContext.PersonApprovalScopes.AddRange(scopeChange.Added);
        }
    }

    /// <summary>
    /// SingleOrDefaultAsync returns null when no row matches and throws if more than one does.
    /// </summary>
    private async Task<PersonApproval?> ReloadPersonApprovalAsync(int id, CancellationToken cancellationToken = default)
    {
        return await GetPersonApprovalWithIncludes()
            .AsNoTracking()
            .SingleOrDefaultAsync(a => a.Id == id, cancellationToken);
    }

    /// <summary>
    /// AsSplitQuery makes EF issue separate SQL queries for the included navigations instead of one
    /// wide join. The conditional ThenInclude loads ApprovalDiscipline through a Standard that may
    /// be null.
    /// </summary>
    private IQueryable<PersonApproval> GetPersonApprovalWithIncludes() => _dbContext.PersonApprovals
        .Include(pa => pa.CertifiedPerson)
        .Include(pa => pa.Employer)
        .Include(pa => pa.Standard)
            .ThenInclude(s => s != null ? s.ApprovalDiscipline : null)
        .Include(pa => pa.Level)
        .AsSplitQuery();

    /// <summary>
    /// Ordering by Id gives the DTO a stable link order in which the lowest-id link comes first.
    /// </summary>
    private Task<List<CompanyPerson>> LoadCompanyLinksForPersonAsync(int personId, CancellationToken cancellationToken = default)
    {
        return _dbContext.CompanyPeople
            .AsNoTracking()
            .Include(link => link.Company)
            .Where(link => link.PersonId == personId)
            .OrderBy(link => link.Id)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Scopes are returned sorted by the linked scope's name, not in insertion order.
    /// </summary>
    private Task<List<PersonApprovalScope>> LoadScopesForApprovalAsync(int approvalId, CancellationToken cancellationToken = default)
    {
        return _dbContext.PersonApprovalScopes
            .AsNoTracking()
            .Include(scope => scope.Scope)
            .Where(scope => scope.PersonApprovalId == approvalId)
            .OrderBy(scope => scope.Scope.Name)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The logging source generator implements these partial methods. The two EventIds keep create
    /// and update entries apart in the logs.
    /// </summary>
    [Microsoft.Extensions.Logging.LoggerMessage(
        EventId = 2033,
        Level = Microsoft.Extensions.Logging.LogLevel.Information,
        Message = "Created person approval {ApprovalId} for certified person {CertifiedPersonId}. IssuerId={IssuerId}, EmployerId={EmployerId}, ScopeCount={ScopeCount}")]
    private static partial void LogCreatedPersonApprovalForCertifiedPerson(
        Microsoft.Extensions.Logging.ILogger logger,
        int approvalId,
        int certifiedPersonId,
        int? issuerId,
        int? employerId,
        int scopeCount);

    [Microsoft.Extensions.Logging.LoggerMessage(
        EventId = 2034,
        Level = Microsoft.Extensions.Logging.LogLevel.Information,
        Message = "Updated person approval {ApprovalId} for certified person {CertifiedPersonId}. IssuerId={IssuerId}, EmployerId={EmployerId}, ScopeCount={ScopeCount}")]
    private static partial void LogUpdatedPersonApprovalForCertifiedPerson(
        Microsoft.Extensions.Logging.ILogger logger,
        int approvalId,
        int certifiedPersonId,
        int? issuerId,
        int? employerId,
        int scopeCount);
}
