/*
 * Looks up what a person application refers to. That is a discipline by subtype, whether a
 * standard and how many scopes belong to a discipline, and whether a country exists. It also finds
 * an existing certificate, an employee's display name and a certified person, each nullable.
 */
namespace BririNia.Application.Features.Applications.PersonApplications;

public interface IPersonApplicationReferenceQuery
{
    Task<PersonApplicationDisciplineReference?> ResolveDisciplineAsync(
        string personApprovalSubtype,
        CancellationToken cancellationToken = default);

    Task<bool> StandardBelongsToDisciplineAsync(
        int standardId,
        int approvalDisciplineId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a count rather than a bool, so a caller can compare it with the size of scopeIds.
    /// </summary>
    Task<int> CountScopesInDisciplineAsync(
        IReadOnlyCollection<int> scopeIds,
        int approvalDisciplineId,
        CancellationToken cancellationToken = default);

    Task<bool> CountryExistsAsync(
        int countryId,
        CancellationToken cancellationToken = default);

    Task<PersonApplicationExistingCertificate?> FindPersonCertificateAsync(
        int personApprovalId,
        CancellationToken cancellationToken = default);

    Task<string?> GetEmployeeDisplayNameAsync(
        int employeeId,
        CancellationToken cancellationToken = default);

    Task<PersonApplicationCertifiedPersonReference?> FindCertifiedPersonAsync(
        int certifiedPersonId,
        CancellationToken cancellationToken = default);
}

public sealed record PersonApplicationDisciplineReference(int Id, string? Name);

/// <summary>
/// ApprovalDisciplineId is nullable, so an existing certificate can have no discipline.
/// </summary>
public sealed record PersonApplicationExistingCertificate(int Id, int? ApprovalDisciplineId);

public sealed record PersonApplicationCertifiedPersonReference(int Id, string FirstName, string LastName);
