/*
 * Loads one employee by id with its head of research and group, then loads its role links with
 * their roles in a second query, and passes both to EmployeeMapper to build the details DTO; an
 * unknown id returns null before the role query runs.
 */
using BririNia.Application.Features.Employees;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Employees;

public sealed class EmployeeDetailsQuery : IEmployeeDetailsQuery
{
	private readonly CertContext _dbContext;

	public EmployeeDetailsQuery(CertContext dbContext)
	{
		_dbContext = dbContext;
	}

	public async Task<EmployeeDetailsDto?> GetEmployeeAsync(int id, CancellationToken cancellationToken = default)
	{
		Employee? employee = await _dbContext.Employees
			.Include(candidate => candidate.HeadOfResearch)
			.Include(candidate => candidate.Group)
			.FirstOrDefaultAsync(candidate => candidate.Id == id, cancellationToken);

		if (employee is null)
		{
			return null;
		}

		// Ordering by RoleId gives the mapped roles a fixed order, and AsNoTracking keeps these
		// rows out of the change tracker.
		List<EmployeeRole> employeeRoles = await _dbContext.EmployeeRoles
			.AsNoTracking()
			.Include(employeeRole => employeeRole.Role)
			.Where(employeeRole => employeeRole.EmployeeId == employee.Id)
			.OrderBy(employeeRole => employeeRole.RoleId)
			.ToListAsync(cancellationToken);

		return EmployeeMapper.ToEmployeeDetailsDto(employee, employeeRoles);
	}
}
