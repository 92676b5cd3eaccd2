/*
 * Loads an active employee's list view by employee id; the result is nullable.
 */
using BririNia.Application.Features.Employees;

namespace BririNia.Application.Features.Users;

public interface ICurrentUserEmployeeQuery
{
    Task<EmployeeListDto?> GetActiveEmployeeByIdAsync(int employeeId, CancellationToken cancellationToken = default);
}
