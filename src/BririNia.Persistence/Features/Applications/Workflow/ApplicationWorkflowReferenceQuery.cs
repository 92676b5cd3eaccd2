/*
 * Answers read-only lookups for the application workflow with Entity Framework Core queries on
 * CertContext. It checks whether a company exists, checks whether an employee is current and holds
 * a given role, and projects one approval to its id, type and holder. It also lists current
 * research-leader employees. Each method runs one independent query, so calls need no particular
 * order.
 */
using BririNia.Application.Features.Applications;
using BririNia.Application.Features.Applications.Workflow;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Applications.Workflow;

public sealed class ApplicationWorkflowReferenceQuery(CertContext context) : IApplicationWorkflowReferenceQuery
{
    public Task<bool> CompanyExistsAsync(
        int companyId,
        CancellationToken cancellationToken)
    {
        return context.Companies.AnyAsync(company => company.Id == companyId, cancellationToken);
    }

    public Task<bool> IsActiveSicAsync(
        int employeeId,
        CancellationToken cancellationToken)
    {
        return context.Employees.AnyAsync(
            employee => employee.Id == employeeId
                && employee.FormerEmployee != true
                && context.EmployeeRoles.Any(
                    role => role.EmployeeId == employee.Id && role.Role.Name == "SIC-medarbeider"),
            cancellationToken);
    }

    public Task<ApplicationApprovalReference?> GetApprovalAsync(
        int approvalId,
        CancellationToken cancellationToken)
    {
        return context.ProductApprovals
            .AsNoTracking()
            .Where(approval => approval.Id == approvalId)
            .Select(approval => new ApplicationApprovalReference(
                approval.Id,
                approval.ApprovalTypeId,
                approval.HolderId))
            .SingleOrDefaultAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<EligibleApplicationResearchLeader>> ResearchLeadersAsync(
        CancellationToken cancellationToken)
    {
        return await context.Employees
            .AsNoTracking()
            .Where(employee => employee.FormerEmployee != true
                && employee.Email != null
                && employee.Email != ""
                && context.EmployeeRoles.Any(
                    role => role.EmployeeId == employee.Id
                        && role.Role.Name == "Forskningsleder"))
            .OrderBy(employee => employee.LastName)
            .ThenBy(employee => employee.FirstName)
            .Select(employee => new EligibleApplicationResearchLeader(
                employee.Id,
                (employee.FirstName + " " + employee.LastName).Trim(),
                employee.Email!))
            .ToListAsync(cancellationToken);
    }
}
