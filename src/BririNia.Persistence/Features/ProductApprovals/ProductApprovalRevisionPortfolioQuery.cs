/*
 * Reads product-approval rows for the revision portfolio without change tracking. Every read
 * starts from the active-routing base query, then narrows it by request filters, a date-window
 * scope and access rules, and finally projects it into list rows. Each call takes one UTC
 * reference instant from the injected clock and passes it to both the scope filter and the
 * projection, so both see the same "today". The access check runs two queries so that it can tell
 * a missing approval from one the caller may not see. The batch loader reloads changed rows and
 * returns them in the caller's id order.
 */
using System.Linq.Expressions;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using ProductApproval = BririNia.Domain.Model.ProductApproval;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed partial class ProductApprovalRevisionPortfolioQuery : IProductApprovalRevisionPortfolioQuery, IRevisionChecklistAccessQuery
{
    private readonly CertContext _dbContext;
    private readonly TimeProvider _timeProvider;

    public ProductApprovalRevisionPortfolioQuery(
        CertContext dbContext,
        TimeProvider? timeProvider = null)
    {
        _dbContext = dbContext;
        // Defaults to the system clock; a fixed TimeProvider makes the date windows below
        // repeatable.
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<List<ProductApprovalRevisionPortfolioListDto>> GetProductApprovalRevisionPortfolioAsync(
        ProductApprovalRevisionPortfolioParams parameters,
        RevisionPortfolioQueryScope scope,
        CancellationToken cancellationToken = default)
    {
        // A null parameter object counts as "no filters", and its null Scope then means all active
        // approvals.
        parameters ??= new ProductApprovalRevisionPortfolioParams();
        var referenceDateUtc = _timeProvider.GetUtcNow().UtcDateTime;
        var approvalQuery = BuildRevisionPortfolioApprovalQuery(parameters, referenceDateUtc);
        // The access scope is applied after the request filters and before the optional assignment
        // filter; each step only adds conditions to the query.
        approvalQuery = approvalQuery.ApplyRevisionPortfolioAccessScope(_dbContext.Projects.AsNoTracking(), scope.Access);

        if (parameters.AssignedToCurrentUser)
        {
            approvalQuery = approvalQuery.ApplyRevisionPortfolioEmployeeAssignmentScope(scope.Access.EmployeeId);
        }

        return await ProjectRevisionPortfolioQuery(approvalQuery, referenceDateUtc)
            .OrderBy(x => x.Code)
            .ToListAsync(cancellationToken);
    }

    public async Task<ProductApprovalRevisionPortfolioListDto?> GetProductApprovalRevisionPortfolioRowAsync(
        int approvalId,
        CancellationToken cancellationToken = default)
    {
        // Non-positive ids return null without a database round trip.
        if (approvalId <= 0)
        {
            return null;
        }

        var referenceDateUtc = _timeProvider.GetUtcNow().UtcDateTime;
        // A single-row lookup uses only the active-routing base query, with no request filters,
        // scope or access rules; it returns null when the id is not active.
        var query = BuildRevisionPortfolioBaseQuery()
            .Where(approval => approval.Id == approvalId);

        return await ProjectRevisionPortfolioQuery(query, referenceDateUtc)
            .SingleOrDefaultAsync(cancellationToken);
    }

    public async Task<RevisionPortfolioApprovalAccessResult> GetRevisionPortfolioApprovalAccessAsync(
        int approvalId,
        RevisionPortfolioAccess access,
        CancellationToken cancellationToken = default)
    {
        if (approvalId <= 0)
        {
            return RevisionPortfolioApprovalAccessResult.Missing();
        }

        var baseQuery = BuildRevisionPortfolioBaseQuery()
            .Where(approval => approval.Id == approvalId);

        // Existence is checked before access so that an id outside active routing reports Missing
        // rather than Inaccessible; this costs two round trips.
        var exists = await baseQuery.AnyAsync(cancellationToken);
        if (!exists)
        {
            return RevisionPortfolioApprovalAccessResult.Missing();
        }

        var accessible = await baseQuery
            .ApplyRevisionPortfolioAccessScope(_dbContext.Projects.AsNoTracking(), access)
            .AnyAsync(cancellationToken);

        return accessible
            ? RevisionPortfolioApprovalAccessResult.Accessible()
            : RevisionPortfolioApprovalAccessResult.Inaccessible();
    }

    internal async Task<List<ProductApprovalRevisionPortfolioListDto>> LoadUpdatedBatchRowsAsync(
        IReadOnlyCollection<int> changedApprovalIds,
        CancellationToken cancellationToken = default)
    {
        var referenceDateUtc = _timeProvider.GetUtcNow().UtcDateTime;
        // Default parameters add no filters, so any changed id still in active routing is
        // reloaded; ids that dropped out are simply absent.
        var updatedRows = await ProjectRevisionPortfolioQuery(
                BuildRevisionPortfolioApprovalQuery(
                    parameters: new ProductApprovalRevisionPortfolioParams(),
                    referenceDateUtc),
                referenceDateUtc)
            .Where(row => changedApprovalIds.Contains(row.Id))
            .ToListAsync(cancellationToken);
        var updatedRowsById = updatedRows.ToDictionary(row => row.Id);

        // Output follows the input order, and ids with no row are skipped; for ids [7, 3, 9] with
        // 9 no longer active, the result is the rows for 7 and then 3.
        return changedApprovalIds
            .Where(updatedRowsById.ContainsKey)
            .Select(id => updatedRowsById[id])
            .ToList();
    }

    private IQueryable<ProductApproval> BuildRevisionPortfolioBaseQuery()
    {
        return _dbContext.ProductApprovals
            .AsNoTracking()
            .ApplyActiveRevisionPortfolioRouting();
    }

    private IQueryable<ProductApproval> BuildRevisionPortfolioApprovalQuery(
        ProductApprovalRevisionPortfolioParams parameters,
        DateTime referenceDateUtc)
    {
        var query = BuildRevisionPortfolioBaseQuery();

        // The optional filters combine with AND; an empty id list or a null id adds no condition.
        if (parameters.HeadOfResearchId.HasValue)
        {
            query = query.Where(approval => approval.HeadOfResearchId == parameters.HeadOfResearchId.Value);
        }

        if (parameters.RevisionOfficerId.HasValue)
        {
            query = query.Where(approval => approval.RevisionOfficerId == parameters.RevisionOfficerId.Value);
        }

        if (parameters.ApprovalTypeIds.Count > 0)
        {
            query = query.Where(approval => parameters.ApprovalTypeIds.Contains(approval.ApprovalTypeId));
        }

        if (parameters.ProductGroupIds.Count > 0)
        {
            // Correlated subquery: an approval is kept if any of its linked product groups is in
            // the requested list.
            query = query.Where(approval => _dbContext.ProductApprovalProductGroups
                .Any(productGroup =>
                    productGroup.ProductApprovalId == approval.Id &&
                    parameters.ProductGroupIds.Contains(productGroup.ProductGroupId)));
        }

        return ApplyRevisionPortfolioScope(query, parameters.Scope, referenceDateUtc);
    }

    private static IQueryable<ProductApproval> ApplyRevisionPortfolioScope(
        IQueryable<ProductApproval> query,
        RevisionPortfolioScope? scope,
        DateTime referenceDateUtc)
    {
        // Both null and AllActive leave the query unchanged; unknown enum values also fall through
        // to the unfiltered query at the end of the switch.
        if (scope is null || scope == RevisionPortfolioScope.AllActive)
        {
            return query;
        }

        // Windows are built from the UTC date part. For a reference day in month M, the
        // current-month window is [1st of M, 1st of M+1) and month-plus-one is [1st of M+1, 1st of
        // M+2). The 12-month window includes both today and the same day 12 months on, with
        // AddMonths clamping a day 31 into shorter months.
        var today = referenceDateUtc.Date;
        var currentMonthStart = new DateTime(today.Year, today.Month, 1);
        var nextMonthStart = currentMonthStart.AddMonths(1);
        var followingMonthStart = nextMonthStart.AddMonths(1);
        var next12Months = today.AddMonths(12);

        // MissingOfficerAssignment repeats both of these conditions inline, so a change to either
        // must be mirrored there.
        Expression<Func<ProductApproval, bool>> expiringInTwelveMonths = approval =>
            approval.ValidToDate.HasValue &&
            approval.ValidToDate.Value >= today &&
            approval.ValidToDate.Value <= next12Months;
        Expression<Func<ProductApproval, bool>> renewalSentRenewalDateDue = approval =>
            approval.RenewalSentDate.HasValue &&
            !approval.RenewalRecvDate.HasValue;

        return scope switch
        {
            RevisionPortfolioScope.ExpiringInMonthPlusOne => query.Where(approval =>
                approval.ValidToDate.HasValue &&
                approval.ValidToDate.Value >= nextMonthStart &&
                approval.ValidToDate.Value < followingMonthStart),

            RevisionPortfolioScope.ExpiringInCurrentMonth => query.Where(approval =>
                approval.ValidToDate.HasValue &&
                approval.ValidToDate.Value >= currentMonthStart &&
                approval.ValidToDate.Value < nextMonthStart),

            RevisionPortfolioScope.ExpiringInNext12Months => query.Where(expiringInTwelveMonths),

            RevisionPortfolioScope.RenewalSentRenewalDateDue => query.Where(renewalSentRenewalDateDue),

            RevisionPortfolioScope.MissingOfficerAssignment => query.Where(approval =>
                ((approval.ValidToDate.HasValue &&
                        approval.ValidToDate.Value >= today &&
                        approval.ValidToDate.Value <= next12Months) ||
                    (approval.RenewalSentDate.HasValue &&
                        !approval.RenewalRecvDate.HasValue)) &&
                (!approval.RevisionOfficerId.HasValue ||
                    !approval.QualityAssurerId.HasValue)),

            RevisionPortfolioScope.Expired => query.Where(approval =>
                approval.ValidToDate.HasValue &&
                approval.ValidToDate.Value < today),

            _ => query
        };
    }
}
