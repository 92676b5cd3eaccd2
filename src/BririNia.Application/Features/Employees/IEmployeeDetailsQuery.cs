/*
 * Reads one employee's details by id; the nullable result allows for no match.
 */
namespace BririNia.Application.Features.Employees;

public interface IEmployeeDetailsQuery
{
    Task<EmployeeDetailsDto?> GetEmployeeAsync(int id, CancellationToken cancellationToken = default);
}
