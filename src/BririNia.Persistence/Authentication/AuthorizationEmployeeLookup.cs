/*
 * Loads local employee authorization records for an email address in two read-only queries. The
 * first finds the matching employees, and the second reads active role names for their ids; both
 * results are then merged into application authorization models. Transient database failures in
 * either query are rethrown as the classifier's unavailable-data exception, while other exceptions
 * pass through unchanged. The stored address is lower-cased before comparison, so the caller's
 * email must already be lower-case to match.
 */
using BririNia.Application.Authentication;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Authentication
{
    /// <summary>
    /// Provides local employee authorization records.
    /// </summary>
    public sealed class AuthorizationEmployeeLookup : IAuthorizationEmployeeLookup
    {
        private readonly CertContext _dbContext;

        /// <summary>
        /// Initialises the lookup with its application database context.
        /// </summary>
        public AuthorizationEmployeeLookup(CertContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Loads local employee authorization candidates that match the normalised email address.
        /// </summary>
        public async Task<IReadOnlyList<AuthorizationEmployee>> LoadCandidatesByNormalizedEmailAsync(
            string normalizedEmail,
            CancellationToken cancellationToken = default)
        {
            List<Employee> employees;

            try
            {
                // AsNoTracking keeps results out of the context's change tracker. Rows without an
                // email are excluded. Ordering by Id fixes the output order, so ids 7 and 3 come
                // back as 3 then 7.
                employees = await _dbContext.Employees
                    .AsNoTracking()
                    .Where(employee => employee.Email != null &&
                        employee.Email.ToLower() == normalizedEmail)
                    .OrderBy(employee => employee.Id)
                    .ToListAsync(cancellationToken);
            }
#pragma warning disable CA1031 // Classify only unexpected provider exceptions at this persistence boundary.
            catch (Exception exception) when (AuthorizationDataUnavailableClassifier.IsTransient(
                                                  exception))
#pragma warning restore CA1031
            {
                // Only exceptions the classifier judges transient reach this block.
                throw AuthorizationDataUnavailableClassifier.ToUnavailableException(
                    "loading local employee authorization records",
                    exception);
            }

            // When no employee matches, an empty list is returned and the role query is skipped.
            if (employees.Count == 0)
            {
                return [];
            }

            // These ids become the membership filter for the role query.
            int[] employeeIds = employees.Select(employee => employee.Id).ToArray();
            Dictionary<int, List<string>> roleNamesByEmployeeId;

            try
            {
                // Only active roles that carry an employee id are read, projected to the id and
                // the role name.
                var roleRows = await _dbContext.Roles
                    .AsNoTracking()
                    .Where(role => role.Active == true &&
                        role.EmployeeId != null &&
                        employeeIds.Contains(role.EmployeeId.Value))
                    .Select(role => new
                    {
                        EmployeeId = role.EmployeeId!.Value,
                        role.RoleName
                    })
                    .ToListAsync(cancellationToken);

                // Blank or whitespace names are dropped, then duplicates for each employee are
                // removed ignoring case, keeping the first spelling returned. For example,
                // "Admin", "admin" and " " for employee 3 yield just "Admin".
                roleNamesByEmployeeId = roleRows
                    .Where(role => !string.IsNullOrWhiteSpace(role.RoleName))
                    .GroupBy(role => role.EmployeeId)
                    .ToDictionary(
                        group => group.Key,
                        group => group
                            .Select(role => role.RoleName)
                            .Distinct(StringComparer.OrdinalIgnoreCase)
                            .ToList());
            }
#pragma warning disable CA1031 // Classify only unexpected provider exceptions at this persistence boundary.
            catch (Exception exception) when (AuthorizationDataUnavailableClassifier.IsTransient(
                                                  exception))
#pragma warning restore CA1031
            {
                // This uses the same classification as the employee query, with its own operation
                // text.
                throw AuthorizationDataUnavailableClassifier.ToUnavailableException(
                    "loading local role authorization records",
                    exception);
            }

            // Employees without any active named role get an empty list. Each matched employee
            // therefore appears exactly once, in Id order.
            return employees
                .Select(employee => ToAuthorizationEmployee(
                    employee,
                    roleNamesByEmployeeId.GetValueOrDefault(employee.Id, new List<string>())))
                .ToList();
        }

        /// <summary>
        /// Maps a persisted employee record and its normalised roles to the application authorisation model.
        /// </summary>
        private static AuthorizationEmployee ToAuthorizationEmployee(
            Employee employee,
            IReadOnlyCollection<string> roleNames)
        {
            // A missing email maps to an empty string and a missing former-employee flag maps to
            // false. The role names are copied into a new list.
            return new AuthorizationEmployee(
                employee.Id,
                employee.FirstName,
                employee.LastName,
                employee.UserName,
                employee.Email ?? string.Empty,
                employee.FormerEmployee ?? false,
                employee.HeadOfResearchId,
                roleNames.ToList());
        }
    }
}
