/*
 * Backs a batch update of revision portfolio settings on product approvals through one shared
 * context. LoadFactsAsync reads untracked snapshots of the approvals, of the requested project
 * leaders still eligible for the role, and of the projects the caller manages.
 * LoadTrackedApprovalsAsync loads the same approvals as tracked entities, so edits made to them
 * are persisted by a later SaveChangesAsync, which goes through the approval number guard.
 * LoadUpdatedRowsAsync then re-reads the list rows through the portfolio query.
 */
using System.Data;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class UpdateProductApprovalRevisionPortfolioRepository(
    CertContext dbContext,
    ProductApprovalNumberGuard numberGuard,
    ProductApprovalRevisionPortfolioQuery query) : IUpdateProductApprovalRevisionPortfolioRepository
{
    /// <summary>
    /// Equals the smallest value SQL Server's datetime type accepts; CanStoreDate checks against
    /// it.
    /// </summary>
    private static readonly DateTime SqlDateTimeMinValue = new(1753, 1, 1);

    public async Task<UpdateProductApprovalRevisionPortfolioFacts> LoadFactsAsync(
        IReadOnlyCollection<int> approvalIds,
        IReadOnlyCollection<int> requestedProjectLeaderIds,
        RevisionPortfolioAccess access,
        CancellationToken cancellationToken = default)
    {
        // An empty id list skips the query. Ids with no matching approval are simply absent from
        // the dictionary, so callers must treat a missing key as not found.
        var approvals = approvalIds.Count == 0
            ? new Dictionary<int, ProductApprovalRevisionPortfolioApprovalFact>()
            : await dbContext.ProductApprovals
                .AsNoTracking()
                .Where(approval => approvalIds.Contains(approval.Id))
                .Select(approval => new ProductApprovalRevisionPortfolioApprovalFact(
                    approval.Id,
                    approval.HeadOfResearchId,
                    approval.RevisionPortfolioRoutingMode,
                    approval.RevisionOfficerId,
                    approval.QualityAssurerId,
                    approval.ControlProjectId,
                    approval.ApprovalStatusId,
                    approval.RevocedDate,
                    approval.UnderRevision,
                    approval.RenewalIntent))
                .ToDictionaryAsync(approval => approval.Id, cancellationToken);

        // An id is kept only if FormerEmployee is not true (null counts as current) and the
        // employee holds a role named "Prosjektleder". Each kept id maps to that employee's head
        // of research, which may be null.
        var activeRequestedProjectLeaderIds = requestedProjectLeaderIds.Count == 0
            ? new Dictionary<int, int?>()
            : await dbContext.Employees
                .AsNoTracking()
                .Where(employee => requestedProjectLeaderIds.Contains(employee.Id)
                    && employee.FormerEmployee != true
                    && dbContext.EmployeeRoles.Any(employeeRole =>
                        employeeRole.EmployeeId == employee.Id
                        && employeeRole.Role != null
                        && employeeRole.Role.Name == "Prosjektleder"))
                .Select(employee => new
                {
                    employee.Id,
                    employee.HeadOfResearchId
                })
                .ToDictionaryAsync(employee => employee.Id, employee => employee.HeadOfResearchId, cancellationToken);

        // Without project-leader read access this yields an empty set and no query runs.
        var projectLeaderProjectIds = access.CanReadProjectLeaderPortfolio
            ? (await dbContext.Projects
                .AsNoTracking()
                .Where(project => project.ProjectManagerId == access.EmployeeId)
                .Select(project => project.Id)
                .ToListAsync(cancellationToken)).ToHashSet()
            : [];

        return new UpdateProductApprovalRevisionPortfolioFacts(
            approvals,
            activeRequestedProjectLeaderIds,
            projectLeaderProjectIds);
    }

    /// <summary>
    /// No AsNoTracking here: the returned entities must stay tracked for SaveChangesAsync to write
    /// changes to them.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, ProductApproval>> LoadTrackedApprovalsAsync(
        IReadOnlyCollection<int> approvalIds,
        CancellationToken cancellationToken = default)
    {
        return await dbContext.ProductApprovals
            .Where(approval => approvalIds.Contains(approval.Id))
            .ToDictionaryAsync(approval => approval.Id, cancellationToken);
    }

    /// <summary>
    /// For example, 1752-12-31 returns false and 1753-01-01 returns true.
    /// </summary>
    public bool CanStoreDate(DateTime value)
    {
        return value >= SqlDateTimeMinValue;
    }

    public Task SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return numberGuard.SaveChangesWithApprovalNumberGuardAsync(cancellationToken);
    }

    public Task<List<ProductApprovalRevisionPortfolioListDto>> LoadUpdatedRowsAsync(
        IReadOnlyCollection<int> approvalIds,
        CancellationToken cancellationToken = default)
    {
        return query.LoadUpdatedBatchRowsAsync(approvalIds, cancellationToken);
    }
}
