/*
 * Reads employee lists for the application layer from the EF Core context. Results can be filtered
 * by former-employee status, role name, head-of-research id and a substring search over names,
 * user name and email. Two private builders return composable IQueryables, and callers add sorting
 * or LIKE filters before one ToListAsync, so the filtering runs in the database.
 * GetEmployeeListWithCountAsync instead loads the matching employees first. It then awaits seven
 * grouped count queries, one after another, each restricted to those employee ids, and joins the
 * results in memory by id.
 */
using Microsoft.EntityFrameworkCore;
using BririNia.Application.Features.Employees;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.Employees;

public sealed class EmployeeListQuery : IEmployeeListQuery
{
    /// <summary>
    /// Shared by every method. Queries are awaited one at a time, because a single EF Core context
    /// does not support concurrent operations.
    /// </summary>
    private readonly CertContext _dbContext;

    public EmployeeListQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// Each Where becomes true when its argument is left at its default, so callers pass only the
    /// filters they need. FormerEmployee != true keeps rows where the flag is null as well as
    /// false. Role takes the role with the lowest RoleId, so an employee holding RoleIds 3 and 7
    /// shows role 3's name, and is null if the employee has no roles.
    /// </summary>
    private IQueryable<EmployeeListDto> BuildEmployeeListQuery(bool includeFormerEmployees = false, string? roleName = null, int? headOfResearchId = null)
    {
        return _dbContext.Employees
            .AsNoTracking()
            .Where(employee => includeFormerEmployees || employee.FormerEmployee != true)
            .Where(employee => roleName == null || _dbContext.EmployeeRoles.Any(employeeRole => employeeRole.EmployeeId == employee.Id && employeeRole.Role != null && employeeRole.Role.Name == roleName))
            .Where(employee => headOfResearchId == null || employee.HeadOfResearchId == headOfResearchId.Value)
            .Select(employee => new EmployeeListDto
            {
                Id = employee.Id,
                FirstName = employee.FirstName,
                LastName = employee.LastName,
                UserName = employee.UserName,
                Email = employee.Email ?? "",
                FormerEmployee = employee.FormerEmployee ?? false,
                HeadOfResearchId = employee.HeadOfResearchId,
                Role = _dbContext.EmployeeRoles
                    .Where(employeeRole => employeeRole.EmployeeId == employee.Id)
                    .OrderBy(employeeRole => employeeRole.RoleId)
                    .Select(employeeRole => employeeRole.Role != null ? employeeRole.Role.Name : null)
                    .FirstOrDefault()
            });
    }

    /// <summary>
    /// The role filter here is mandatory, unlike in BuildEmployeeListQuery. GroupName falls back to
    /// "" when the employee has no group. CompanyName is the company of the CompanyPeople link with
    /// the smallest Id, or "" when there is none. FormerEmployee is copied without a default.
    /// </summary>
    private IQueryable<HeadOfResearchListDto> BuildRoleEmployeeListQuery(string roleName, bool includeFormerEmployees)
    {
        return _dbContext.Employees
            .AsNoTracking()
            .Where(employee => includeFormerEmployees || employee.FormerEmployee != true)
            .Where(employee => _dbContext.EmployeeRoles.Any(employeeRole => employeeRole.EmployeeId == employee.Id && employeeRole.Role != null && employeeRole.Role.Name == roleName))
            .Select(employee => new HeadOfResearchListDto
            {
                Id = employee.Id,
                FirstName = employee.FirstName,
                LastName = employee.LastName,
                GroupName = employee.Group != null ? employee.Group.Name : "",
                UserName = employee.UserName,
                Email = employee.Email ?? "",
                FormerEmployee = employee.FormerEmployee,
                CompanyName = _dbContext.CompanyPeople
                    .Where(contact => contact.PersonId == employee.Id)
                    .OrderBy(contact => contact.Id)
                    .Select(contact => contact.Company.Name)
                    .FirstOrDefault() ?? ""
            });
    }

    /// <summary>
    /// A search of "*" or null returns the unfiltered list. Any other value is wrapped in % so it
    /// matches anywhere in a field, and % or _ typed by the user keep their LIKE meaning.
    /// </summary>
    public async Task<List<EmployeeListDto>> GetEmployeeListAsync(string search, bool includeFormerEmployees = false, CancellationToken cancellationToken = default)
    {
        var query = BuildEmployeeListQuery(includeFormerEmployees);

        if (search == "*" || search == null)
        {
            return await query.ToListAsync(cancellationToken);
        }

        var searchPattern = $"%{search}%";
        return await query
            .Where(employee =>
                EF.Functions.Like(employee.FirstName, searchPattern) ||
                EF.Functions.Like(employee.LastName, searchPattern) ||
                EF.Functions.Like(employee.UserName, searchPattern) ||
                EF.Functions.Like(employee.Email, searchPattern))
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns employees holding the "Prosjektleder" role, optionally only those under one head of
    /// research, sorted by last name and then first name.
    /// </summary>
    public async Task<List<EmployeeListDto>> GetRevisionOfficerCandidatesAsync(
        bool includeFormerEmployees = false,
        int? headOfResearchId = null,
        CancellationToken cancellationToken = default)
    {
        return await BuildEmployeeListQuery(includeFormerEmployees, roleName: "Prosjektleder", headOfResearchId: headOfResearchId)
            .OrderBy(employee => employee.LastName)
            .ThenBy(employee => employee.FirstName)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The search test sits inside the expression, so "*" or null turns the whole condition into
    /// true. Email stays nullable in the anonymous projection and is defaulted to "" only in the
    /// final mapping.
    /// </summary>
    public async Task<List<EmployeeListWithCountDto>> GetEmployeeListWithCountAsync(string search, bool includeFormerEmployees = false, CancellationToken cancellationToken = default)
    {
        var employees = await _dbContext.Employees
            .AsNoTracking()
            .Where(employee => includeFormerEmployees || employee.FormerEmployee != true)
            .Where(employee =>
                search == "*" || search == null
                ? true
                : EF.Functions.Like(employee.FirstName, $"%{search}%") ||
                  EF.Functions.Like(employee.LastName, $"%{search}%") ||
                  EF.Functions.Like(employee.UserName, $"%{search}%") ||
                  EF.Functions.Like(employee.Email, $"%{search}%"))
            .Select(employee => new
            {
                employee.Id,
                employee.FirstName,
                employee.LastName,
                employee.UserName,
                Email = employee.Email,
                employee.FormerEmployee
            })
            .ToListAsync(cancellationToken);

        // Returning early skips the seven count queries, which would otherwise run with an empty
        // id list.
        if (employees.Count == 0)
        {
            return [];
        }

        // This in-memory id list is translated into an IN filter in every count query below. Each
        // count query therefore covers only the employees found above.
        var employeeIds = employees.Select(employee => employee.Id).ToList();

        // Number of projects whose ProjectManagerId is the employee.
        var managerForProjectCounts = await _dbContext.Projects
            .AsNoTracking()
            .Where(project => project.ProjectManagerId != null && employeeIds.Contains(project.ProjectManagerId.Value))
            .GroupBy(project => project.ProjectManagerId!.Value)
            .Select(group => new
            {
                EmployeeId = group.Key,
                Count = group.Count()
            })
            .ToDictionaryAsync(row => row.EmployeeId, row => row.Count, cancellationToken);

        // Counts only the managed projects that at least one ProductApproval names as its
        // ControlProjectId. A project counts once however many approvals point to it, so this
        // never exceeds the project count.
        var managerForControlProjectCounts = await _dbContext.Projects
            .AsNoTracking()
            .Where(project => project.ProjectManagerId != null && employeeIds.Contains(project.ProjectManagerId.Value))
            .Where(project => _dbContext.ProductApprovals
                .Any(approval => approval.ControlProjectId == project.Id))
            .GroupBy(project => project.ProjectManagerId!.Value)
            .Select(group => new
            {
                EmployeeId = group.Key,
                Count = group.Count()
            })
            .ToDictionaryAsync(row => row.EmployeeId, row => row.Count, cancellationToken);

        // Counts approvals rather than projects. A managed control project referenced by two
        // approvals adds 2 here but 1 to the control-project count above.
        var managerForApprovalCounts = await _dbContext.ProductApprovals
            .AsNoTracking()
            .Where(approval => approval.ControlProject != null && approval.ControlProject.ProjectManagerId != null && employeeIds.Contains(approval.ControlProject.ProjectManagerId.Value))
            .GroupBy(approval => approval.ControlProject!.ProjectManagerId!.Value)
            .Select(group => new
            {
                EmployeeId = group.Key,
                Count = group.Count()
            })
            .ToDictionaryAsync(row => row.EmployeeId, row => row.Count, cancellationToken);

        // Products reach their manager through ProductApproval, then ControlProject, then
        // ProjectManagerId. A product missing any link on that path is left out.
        var managerForProductCounts = await _dbContext.Products
            .AsNoTracking()
            .Where(product => product.ProductApproval != null && product.ProductApproval.ControlProject != null && product.ProductApproval.ControlProject.ProjectManagerId != null && employeeIds.Contains(product.ProductApproval.ControlProject.ProjectManagerId.Value))
            .GroupBy(product => product.ProductApproval!.ControlProject!.ProjectManagerId!.Value)
            .Select(group => new
            {
                EmployeeId = group.Key,
                Count = group.Count()
            })
            .ToDictionaryAsync(row => row.EmployeeId, row => row.Count, cancellationToken);

        // Follow-ups where the employee is the officer.
        var officerForFollowUpCounts = await _dbContext.FollowUps
            .AsNoTracking()
            .Where(followUp => followUp.OfficerId != null && employeeIds.Contains(followUp.OfficerId.Value))
            .GroupBy(followUp => followUp.OfficerId!.Value)
            .Select(group => new
            {
                EmployeeId = group.Key,
                Count = group.Count()
            })
            .ToDictionaryAsync(row => row.EmployeeId, row => row.Count, cancellationToken);

        // Approvals where the employee is the approval officer, which is independent of who
        // manages the control project.
        var officerForApprovalCounts = await _dbContext.ProductApprovals
            .AsNoTracking()
            .Where(approval => approval.ApprovalOfficerId != null && employeeIds.Contains(approval.ApprovalOfficerId.Value))
            .GroupBy(approval => approval.ApprovalOfficerId!.Value)
            .Select(group => new
            {
                EmployeeId = group.Key,
                Count = group.Count()
            })
            .ToDictionaryAsync(row => row.EmployeeId, row => row.Count, cancellationToken);

        // Counts the employees who list this employee as their HeadOfResearchId. Former employees
        // are counted too, since no FormerEmployee filter applies here.
        var researchManagerForEmployeeCounts = await _dbContext.Employees
            .AsNoTracking()
            .Where(employee => employee.HeadOfResearchId != null && employeeIds.Contains(employee.HeadOfResearchId.Value))
            .GroupBy(employee => employee.HeadOfResearchId!.Value)
            .Select(group => new
            {
                EmployeeId = group.Key,
                Count = group.Count()
            })
            .ToDictionaryAsync(row => row.EmployeeId, row => row.Count, cancellationToken);

        // GetValueOrDefault supplies 0 for employees with no rows in a grouping. For example, an
        // employee with two managed projects and no follow-ups gets ManagerForProjectCount 2 and
        // OfficerForFollowUpCount 0. Output order follows the first employee query.
        return employees
            .Select(employee => new EmployeeListWithCountDto
            {
                Id = employee.Id,
                FirstName = employee.FirstName,
                LastName = employee.LastName,
                UserName = employee.UserName,
                Email = employee.Email ?? "",
                FormerEmployee = employee.FormerEmployee ?? false,
                ManagerForProjectCount = managerForProjectCounts.GetValueOrDefault(employee.Id),
                ManagerForControlProjectCount = managerForControlProjectCounts.GetValueOrDefault(employee.Id),
                ManagerForApprovalCount = managerForApprovalCounts.GetValueOrDefault(employee.Id),
                ManagerForProductCount = managerForProductCounts.GetValueOrDefault(employee.Id),
                OfficerForFollowUpCount = officerForFollowUpCounts.GetValueOrDefault(employee.Id),
                OfficerForApprovalCount = officerForApprovalCounts.GetValueOrDefault(employee.Id),
                ResearchManagerForEmployeeCount = researchManagerForEmployeeCounts.GetValueOrDefault(employee.Id)
            })
            .ToList();
    }

    /// <summary>
    /// Returns every employee whose HeadOfResearchId equals id, with no role check. Unlike the
    /// other methods, former employees are included by default. Group is "" when the employee has
    /// no group or the group has no name.
    /// </summary>
    public async Task<List<EmployeeListWithGroupDto>> GetResearchersForHeadOfResearchAsync(int id, bool includeFormerEmployees = true, CancellationToken cancellationToken = default)
    {
        return await _dbContext.Employees
            .Include(employee => employee.Group)
            .Where(employee => employee.HeadOfResearchId == id)
            .Where(employee => includeFormerEmployees || employee.FormerEmployee != true)
            .Select(employee => new EmployeeListWithGroupDto
            {
                Id = employee.Id,
                Name = employee.Name,
                FormerEmployee = employee.FormerEmployee ?? false,
                Group = employee.Group != null ? employee.Group.Name ?? "" : ""
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Employees with the "Forskningsleder" role, narrowed by ApplySearch.
    /// </summary>
    public async Task<List<HeadOfResearchListDto>> GetHeadOfResearchListAsync(string search, bool includeFormerEmployees, CancellationToken cancellationToken = default)
    {
        var query = BuildRoleEmployeeListQuery("Forskningsleder", includeFormerEmployees);
        return await ApplySearch(query, search)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Same query shape as GetHeadOfResearchListAsync, but for the "Prosjektleder" role.
    /// </summary>
    public async Task<List<HeadOfResearchListDto>> GetProjectLeaderListAsync(string search, bool includeFormerEmployees, CancellationToken cancellationToken = default)
    {
        var query = BuildRoleEmployeeListQuery("Prosjektleder", includeFormerEmployees);
        return await ApplySearch(query, search)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Filters on the projected DTO properties, which EF Core maps back to the underlying columns,
    /// so the LIKE still runs in SQL. The "*" and null handling matches GetEmployeeListAsync, and
    /// the query is returned unchanged in that case.
    /// </summary>
    private static IQueryable<HeadOfResearchListDto> ApplySearch(IQueryable<HeadOfResearchListDto> query, string search)
    {
        if (search == "*" || search == null)
        {
            return query;
        }

        var searchPattern = $"%{search}%";
        return query.Where(employee =>
            EF.Functions.Like(employee.FirstName, searchPattern) ||
            EF.Functions.Like(employee.LastName, searchPattern) ||
            EF.Functions.Like(employee.UserName, searchPattern) ||
            EF.Functions.Like(employee.Email, searchPattern));
    }
}
