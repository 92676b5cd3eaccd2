/*
 * Provides read-only lookups against the certification database for person applications. Each
 * method runs one no-tracking EF Core query on the shared CertContext and returns an existence
 * flag, a count or a small projection, or null when no row matches. Resolving a discipline goes
 * through a static helper: it first maps the approval subtype to a discipline name, then finds the
 * discipline with that name.
 */
using BririNia.Application.Features.Applications.PersonApplications;
using BririNia.Domain;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Applications.PersonApplications;

public sealed class PersonApplicationReferenceQuery : IPersonApplicationReferenceQuery
{
    /// <summary>
    /// Every query in this class runs on this context with AsNoTracking, so the returned data is
    /// never tracked for saving.
    /// </summary>
    private readonly CertContext _context;

    public PersonApplicationReferenceQuery(CertContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Returns null either when the subtype has no known discipline name or when no discipline row
    /// has that name.
    /// </summary>
    public Task<PersonApplicationDisciplineReference?> ResolveDisciplineAsync(
        string personApprovalSubtype,
        CancellationToken cancellationToken = default) =>
        PersonApplicationDisciplines.ResolveAsync(_context, personApprovalSubtype, cancellationToken);

    public Task<bool> StandardBelongsToDisciplineAsync(
        int standardId,
        int approvalDisciplineId,
        CancellationToken cancellationToken = default) =>
        _context.ApprovalStandards
            .AsNoTracking()
            .AnyAsync(
                standard => standard.Id == standardId
                    && standard.ApprovalDisciplineId == approvalDisciplineId,
                cancellationToken);

    /// <summary>
    /// An empty id list returns 0 without a database query. Ids are matched with Contains, so a
    /// repeated id counts once: {4, 4, 7}, all in the discipline, gives 2, not 3.
    /// </summary>
    public Task<int> CountScopesInDisciplineAsync(
        IReadOnlyCollection<int> scopeIds,
        int approvalDisciplineId,
        CancellationToken cancellationToken = default) =>
        scopeIds.Count == 0
            ? Task.FromResult(0)
            : _context.Scopes
                .AsNoTracking()
                .CountAsync(
                    scope => scopeIds.Contains(scope.Id)
                        && scope.ApprovalDisciplineId == approvalDisciplineId,
                    cancellationToken);

    public Task<bool> CountryExistsAsync(
        int countryId,
        CancellationToken cancellationToken = default) =>
        _context.Countries
            .AsNoTracking()
            .AnyAsync(country => country.Id == countryId, cancellationToken);

    /// <summary>
    /// The discipline is the approval's own id, falling back to its standard's discipline, and is
    /// null when neither is set. Returns null when the approval does not exist.
    /// </summary>
    public Task<PersonApplicationExistingCertificate?> FindPersonCertificateAsync(
        int personApprovalId,
        CancellationToken cancellationToken = default) =>
        _context.PersonApprovals
            .AsNoTracking()
            .Where(approval => approval.Id == personApprovalId)
            .Select(approval => new PersonApplicationExistingCertificate(
                approval.Id,
                approval.ApprovalDisciplineId
                    ?? (approval.Standard != null ? approval.Standard.ApprovalDisciplineId : null)))
            .FirstOrDefaultAsync(cancellationToken);

    public async Task<string?> GetEmployeeDisplayNameAsync(
        int employeeId,
        CancellationToken cancellationToken = default)
    {
        var employee = await _context.Employees
            .AsNoTracking()
            .Where(value => value.Id == employeeId)
            .Select(value => new { value.FirstName, value.LastName })
            .FirstOrDefaultAsync(cancellationToken);
        // Trim drops the joining space when one name part is empty, so an empty first name yields
        // only the last name.
        return employee is null ? null : $"{employee.FirstName} {employee.LastName}".Trim();
    }

    public Task<PersonApplicationCertifiedPersonReference?> FindCertifiedPersonAsync(
        int certifiedPersonId,
        CancellationToken cancellationToken = default) =>
        _context.CertifiedPeople
            .AsNoTracking()
            .Where(person => person.Id == certifiedPersonId)
            .Select(person => new PersonApplicationCertifiedPersonReference(
                person.Id,
                person.FirstName,
                person.LastName))
            .FirstOrDefaultAsync(cancellationToken);
}

internal static class PersonApplicationDisciplines
{
    internal static async Task<PersonApplicationDisciplineReference?> ResolveAsync(
        CertContext context,
        string personApprovalSubtype,
        CancellationToken cancellationToken)
    {
        // An unrecognised subtype stops here with null, so no query is sent.
        var name = PersonApplicationSchemes.DisciplineName(personApprovalSubtype);
        if (name is null) return null;
        // Ordering by Id means that when several disciplines share the name, the lowest Id is the
        // one returned.
        return await context.ApprovalDisciplines.AsNoTracking()
            .Where(discipline => discipline.Name == name)
            .OrderBy(discipline => discipline.Id)
            .Select(discipline => new PersonApplicationDisciplineReference(discipline.Id, discipline.Name))
            .FirstOrDefaultAsync(cancellationToken);
    }
}
