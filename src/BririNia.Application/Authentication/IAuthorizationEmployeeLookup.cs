/*
 * Loads the employees that a normalized e-mail could match, which may be several.
 */
namespace BririNia.Application.Authentication;

public interface IAuthorizationEmployeeLookup
{
    Task<IReadOnlyList<AuthorizationEmployee>> LoadCandidatesByNormalizedEmailAsync(string normalizedEmail, CancellationToken cancellationToken = default);
}
