/*
 * Reads employees: LoadAsync fetches one employee with head of research and group, adds its role
 * links from LoadRolesAsync, and maps both into the details DTO. The filter extensions narrow an
 * employee query before it runs, by dropping former employees or matching a search term.
 */
using System.Linq;
using System.Linq.Expressions;
using BririNia.Application.Features.Employees;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.Persistence.DataAccess.Common;
using Microsoft.EntityFrameworkCore;
using static BririNia.Persistence.DataAccess.Common.LikePatterns;

namespace BririNia.Persistence.Features.Employees;

internal static class EmployeeDetailsLoader
{
    internal static async Task<EmployeeDetailsDto?> LoadAsync(
        CertContext context,
        int id,
        CancellationToken cancellationToken)
    {
        var employee = await context.Employees
            .Include(candidate => candidate.HeadOfResearch)
            .Include(candidate => candidate.Group)
            .FirstOrDefaultAsync(candidate => candidate.Id == id, cancellationToken);
        // A missing employee returns null here, before any role query is sent.
        if (employee is null) return null;

        var employeeRoles = await LoadRolesAsync(context, employee.Id, cancellationToken);
        return EmployeeMapper.ToEmployeeDetailsDto(employee, employeeRoles);
    }

    internal static Task<List<EmployeeRole>> LoadRolesAsync(
        CertContext context,
        int employeeId,
        CancellationToken cancellationToken)
    {
        // Roles are sorted by RoleId so the mapped list has the same order on every load.
        return context.EmployeeRoles
            .AsNoTracking()
            .Include(employeeRole => employeeRole.Role)
            .Where(employeeRole => employeeRole.EmployeeId == employeeId)
            .OrderBy(employeeRole => employeeRole.RoleId)
            .ToListAsync(cancellationToken);
    }
}

internal static class EmployeeListFilters
{
    internal static IQueryable<Employee> WhereCurrent(
        this IQueryable<Employee> employees,
        bool includeFormerEmployees)
    {
        // Keeps every row whose flag is anything other than true, so only rows marked as former
        // are dropped.
        return includeFormerEmployees
            ? employees
            : employees.Where(employee => employee.FormerEmployee != true);
    }

    internal static IQueryable<Employee> WhereMatchesSearch(this IQueryable<Employee> employees, string search)
    {
        // A lone asterisk or null means no search, so the query comes back unchanged.
        if (search == "*" || search == null) return employees;
        var searchPattern = Contains(search);
        // A row matches when any of the four columns contains the pattern; the backslash is the
        // LIKE escape character, so any escaped wildcard in the pattern must use it.
        return employees.Where(employee =>
            EF.Functions.Like(employee.FirstName, searchPattern, "\\")
            || EF.Functions.Like(employee.LastName, searchPattern, "\\")
            || EF.Functions.Like(employee.UserName, searchPattern, "\\")
            || EF.Functions.Like(employee.Email, searchPattern, "\\"));
    }
}
