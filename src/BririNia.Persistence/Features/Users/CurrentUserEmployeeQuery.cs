/*
 * Looks up one employee by id in a read-only query that leaves out former employees, then maps the
 * match to a list DTO or returns null.
 */
using BririNia.Application.Features.Employees;
using BririNia.Application.Features.Users;
using BririNia.Persistence.Features.Employees;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Users;

public sealed class CurrentUserEmployeeQuery : ICurrentUserEmployeeQuery
{
    private readonly CertContext _dbContext;

    public CurrentUserEmployeeQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<EmployeeListDto?> GetActiveEmployeeByIdAsync(
        int employeeId,
        CancellationToken cancellationToken = default)
    {
        // SingleOrDefaultAsync throws if more than one row matches, and gives null when the id is
        // missing or belongs to a former employee.
        var employee = await _dbContext.Employees
            .AsNoTracking()
            .SingleOrDefaultAsync(
                candidate => candidate.Id == employeeId && candidate.FormerEmployee != true,
                cancellationToken);

        return employee is null ? null : EmployeeMapper.ToEmployeeListDto(employee);
    }
}
