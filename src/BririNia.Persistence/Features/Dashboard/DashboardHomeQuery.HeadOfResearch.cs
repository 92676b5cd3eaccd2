/*
 * Lists the current employees under a given head of research who hold the role named
 * "Prosjektleder". They are ordered by last name, then first name, and returned as rows with an id
 * and a display name. The query reads through the class's _dbContext field without change tracking
 * and runs as a single database query.
 */
using BririNia.Application.Features.Dashboard;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Dashboard;

public sealed partial class DashboardHomeQuery : IDashboardHomeQuery
{
    public async Task<List<HeadOfResearchProjectLeaderRow>> GetHeadOfResearchProjectLeadersAsync(
        int headOfResearchId,
        CancellationToken cancellationToken)
    {
        return await _dbContext.Employees
            .AsNoTracking()
            .Where(
                employee => employee.HeadOfResearchId == headOfResearchId &&
                            employee.FormerEmployee != true &&
                            _dbContext.EmployeeRoles.Any(employeeRole =>
                                employeeRole.EmployeeId == employee.Id &&
                                employeeRole.Role != null &&
                                employeeRole.Role.Name == "Prosjektleder"))
            .OrderBy(employee => employee.LastName)
            .ThenBy(employee => employee.FirstName)
            .Select(
                employee => new HeadOfResearchProjectLeaderRow
                {
                    Id = employee.Id,
                    Name = (employee.FirstName + " " + employee.LastName).Trim()
                })
            .ToListAsync(cancellationToken);
    }
}
