/*
 * Creates, updates and deletes employees, saving each change at once and logging it with the
 * employee id. Create and update map the input onto the entity with EmployeeMapper, then read the
 * employee back with EmployeeDetailsLoader, so the result reflects the saved row. Update and
 * delete first load the employee tracked. They report an unknown id as null or false instead of
 * throwing.
 */
using BririNia.Application.Features.Employees;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BririNia.Persistence.Features.Employees;

// EmployeeMapper's ToEmployee and UpdateEmployee fill the entity, EmployeeDetailsLoader reads it back.
public sealed partial class EmployeeRepository : IEmployeeRepository
{
    private readonly CertContext _dbContext;
    private readonly ILogger<EmployeeRepository> _logger;

    public EmployeeRepository(CertContext dbContext, ILogger<EmployeeRepository> logger)
    {
        _dbContext = dbContext;
        _logger = logger;
    }

    public async Task<EmployeeDetailsDto> CreateEmployeeAsync(EmployeeCreateUpdateDto employeeDto, CancellationToken cancellationToken = default)
    {
        var employee = EmployeeMapper.ToEmployee(employeeDto);
        _dbContext.Employees.Add(employee);
        await _dbContext.SaveChangesAsync(cancellationToken);
        LogCreatedEmployee(_logger, employee.Id);

        // The employee was just saved on this context, so its id is set and the loader is expected
        // to find it.
        return (await EmployeeDetailsLoader.LoadAsync(_dbContext, employee.Id, cancellationToken))!;
    }

    public async Task<EmployeeDetailsDto?> UpdateEmployeeAsync(int id, EmployeeCreateUpdateDto employeeDto, CancellationToken cancellationToken = default)
    {
        // The employee is loaded tracked, so SaveChangesAsync below writes the changes that the
        // mapper makes.
        var employee = await _dbContext.Employees
            .FirstOrDefaultAsync(candidate => candidate.Id == id, cancellationToken);
        if (employee is null)
        {
            return null;
        }

        EmployeeMapper.UpdateEmployee(employeeDto, employee);
        await _dbContext.SaveChangesAsync(cancellationToken);
        LogUpdatedEmployee(_logger, employee.Id);

        return await EmployeeDetailsLoader.LoadAsync(_dbContext, employee.Id, cancellationToken);
    }

    public async Task<bool> DeleteEmployeeAsync(int id, CancellationToken cancellationToken = default)
    {
        var employee = await _dbContext.Employees
            .FirstOrDefaultAsync(candidate => candidate.Id == id, cancellationToken);
        if (employee is null)
        {
            return false;
        }

        _dbContext.Employees.Remove(employee);
        await _dbContext.SaveChangesAsync(cancellationToken);
        // The requested id is logged, and it equals the id of the removed employee.
        LogDeletedEmployee(_logger, id);
        return true;
    }

    /// <summary>
    /// Source-generated log methods. Event ids 2030 to 2032 tell create, update and delete apart in
    /// the logs.
    /// </summary>
    [LoggerMessage(EventId = 2030, Level = LogLevel.Information, Message = "Created employee {EmployeeId}")]
    private static partial void LogCreatedEmployee(ILogger logger, int employeeId);

    [LoggerMessage(EventId = 2031, Level = LogLevel.Information, Message = "Updated employee {EmployeeId}")]
    private static partial void LogUpdatedEmployee(ILogger logger, int employeeId);

    [LoggerMessage(EventId = 2032, Level = LogLevel.Information, Message = "Deleted employee {EmployeeId}")]
    private static partial void LogDeletedEmployee(ILogger logger, int employeeId);
}
