/*
 * Employee writes. Create returns the new details, update returns a nullable result and delete
 * returns a bool, so the caller must check the last two outcomes.
 */
namespace BririNia.Application.Features.Employees;

public interface IEmployeeRepository
{
    Task<EmployeeDetailsDto> CreateEmployeeAsync(EmployeeCreateUpdateDto employeeDto, CancellationToken cancellationToken = default);
    Task<EmployeeDetailsDto?> UpdateEmployeeAsync(int id, EmployeeCreateUpdateDto employeeDto, CancellationToken cancellationToken = default);
    Task<bool> DeleteEmployeeAsync(int id, CancellationToken cancellationToken = default);
}
