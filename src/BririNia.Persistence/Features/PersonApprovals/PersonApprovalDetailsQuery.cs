/*
 * Loads one person approval by id together with its certified person, employer, standard (with the
 * standard's approval discipline) and level, then runs two more read-only queries for the
 * certified person's company links and the approval's scopes. All three results go to
 * PersonApprovalMapper to build the DTO; when no approval has the id, null is returned and the
 * follow-up queries are skipped.
 */
using BririNia.Application.Features.PersonApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.PersonApprovals;

public sealed class PersonApprovalDetailsQuery : IPersonApprovalDetailsQuery
{
    private readonly CertContext _dbContext;

    public PersonApprovalDetailsQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<PersonApprovalDto?> GetPersonApprovalAsync(int id, CancellationToken cancellationToken)
    {
        // SingleOrDefaultAsync throws if more than one approval matches the id, and returns null
        // when none does.
        var personApproval = await GetPersonApprovalWithIncludes()
            .AsNoTracking()
            .SingleOrDefaultAsync(approval => approval.Id == id, cancellationToken);
        if (personApproval is null)
        {
            return null;
        }

        // Company links are ordered by link id and scopes by scope name, so the mapped lists come
        // out in a stable order.
        var companyLinks = await _dbContext.CompanyPeople
            .AsNoTracking()
            .Include(link => link.Company)
            .Where(link => link.PersonId == personApproval.CertifiedPersonId)
            .OrderBy(link => link.Id)
            .ToListAsync(cancellationToken);

        var scopes = await _dbContext.PersonApprovalScopes
            .AsNoTracking()
            .Include(scope => scope.Scope)
            .Where(scope => scope.PersonApprovalId == personApproval.Id)
            .OrderBy(scope => scope.Scope.Name)
            .ToListAsync(cancellationToken);

        return PersonApprovalMapper.ToPersonApprovalDto(
            personApproval,
            companyLinks,
            scopes);
    }

    /// <summary>
    /// AsSplitQuery makes EF Core load the included navigations in separate SQL queries rather than
    /// one wide join.
    /// </summary>
    private IQueryable<PersonApproval> GetPersonApprovalWithIncludes()
    {
        return _dbContext.PersonApprovals
            .Include(approval => approval.CertifiedPerson)
            .Include(approval => approval.Employer)
            .Include(approval => approval.Standard)
            .ThenInclude(standard => standard != null ? standard.ApprovalDiscipline : null)
            .Include(approval => approval.Level)
            .AsSplitQuery();
    }
}
