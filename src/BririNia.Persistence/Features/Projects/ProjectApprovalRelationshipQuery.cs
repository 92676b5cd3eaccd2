/*
 * Reads the product approvals linked to a project with EF Core, where a link is the approval's
 * initial project, its control project, or either one. Each result is turned into a display DTO
 * whose Name joins the approval type code, number and name. BuildProductApprovalQuery turns the
 * type string into the filter. The paged methods run two queries on the same filter: a total
 * count, then an ordered Skip/Take page. They return both together in
 * ProjectApprovalRelationshipPageData.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.Projects;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Projects;

public sealed class ProjectApprovalRelationshipQuery(CertContext dbContext) : IProjectApprovalRelationshipQuery
{
    /// <summary>
    /// Distinct runs on the projected DTO rows, and the list is sorted by the joined display Name
    /// rather than by type code and number.
    /// </summary>
    public async Task<List<ProductApprovalForProjectDto>> GetProductApprovalsForProjectAsync(int id, string type, CancellationToken cancellationToken)
    {
        return await BuildProductApprovalQuery(id, type)
            .Select(approval => new ProductApprovalForProjectDto
            {
                Id = approval.Id,
                Name = approval.ApprovalType.Code + " " + approval.Number + " " + approval.Name,
                Status = approval.ApprovalStatus.Name,
                IssuedDate = approval.IssuedDate,
                ValidToDate = approval.ValidToDate
            })
            .Distinct()
            .OrderBy(approval => approval.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<ProjectApprovalRelationshipPageData> GetProductApprovalsForProjectPageAsync(
        int id,
        string type,
        int page,
        int pageSize,
        CancellationToken cancellationToken)
    {
        var query = BuildProductApprovalQuery(id, type);
        // The total is the count of distinct approval Ids under the same filter, and it is taken
        // before paging so callers can work out the page count.
        var totalCount = await query.Select(approval => approval.Id).Distinct().CountAsync(cancellationToken);
        // Page is 1-based. With pageSize 20, page 1 skips 0 rows and page 3 skips 40, then each
        // takes up to 20, ordered by type code and then number.
        var items = await query
            .OrderBy(approval => approval.ApprovalType.Code)
            .ThenBy(approval => approval.Number)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(approval => new ProductApprovalForProjectDto
            {
                Id = approval.Id,
                Name = approval.ApprovalType.Code + " " + approval.Number + " " + approval.Name,
                Status = approval.ApprovalStatus.Name,
                IssuedDate = approval.IssuedDate,
                ValidToDate = approval.ValidToDate
            })
            .ToListAsync(cancellationToken);

        return new ProjectApprovalRelationshipPageData(items, totalCount);
    }

    /// <summary>
    /// The ToListAsync task is returned directly, without async or await, and the list is ordered
    /// the same way as the paged lists.
    /// </summary>
    public Task<List<ProductApprovalForProjectDto>> GetInitialProjectApprovalsAsync(int id, CancellationToken cancellationToken)
    {
        return dbContext.ProductApprovals.AsNoTracking()
            .Where(approval => approval.InitialProjectId == id)
            .OrderBy(approval => approval.ApprovalType.Code)
            .ThenBy(approval => approval.Number)
            .Select(approval => new ProductApprovalForProjectDto
            {
                Id = approval.Id,
                Name = approval.ApprovalType.Code + " " + approval.Number + " " + approval.Name,
                Status = approval.ApprovalStatus.Name,
                IssuedDate = approval.IssuedDate,
                ValidToDate = approval.ValidToDate
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<ProjectApprovalRelationshipPageData> GetInitialProjectApprovalsPageAsync(
        int id,
        int page,
        int pageSize,
        CancellationToken cancellationToken)
    {
        // The same filtered query feeds both the count and the page, so totalCount describes the
        // rows that the pages are drawn from.
        var query = dbContext.ProductApprovals.AsNoTracking().Where(approval => approval.InitialProjectId == id);
        var totalCount = await query.CountAsync(cancellationToken);
        var items = await query
            .OrderBy(approval => approval.ApprovalType.Code)
            .ThenBy(approval => approval.Number)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(approval => new ProductApprovalForProjectDto
            {
                Id = approval.Id,
                Name = approval.ApprovalType.Code + " " + approval.Number + " " + approval.Name,
                Status = approval.ApprovalStatus.Name,
                IssuedDate = approval.IssuedDate,
                ValidToDate = approval.ValidToDate
            })
            .ToListAsync(cancellationToken);

        return new ProjectApprovalRelationshipPageData(items, totalCount);
    }

    /// <summary>
    /// This runs three separate count queries. An approval whose initial and control project are
    /// both this project counts in both of the first two but only once in the third. For example, 3
    /// initial, 2 control and 1 shared gives 3, 2 and 4.
    /// </summary>
    public async Task<ProjectApprovalCounts> GetProjectApprovalCountsAsync(int id, CancellationToken cancellationToken)
    {
        var initialCount = await dbContext.ProductApprovals.Where(approval => approval.InitialProjectId == id).CountAsync(cancellationToken);
        var controlCount = await dbContext.ProductApprovals.Where(approval => approval.ControlProjectId == id).CountAsync(cancellationToken);
        var distinctControlOrInitialCount = await dbContext.ProductApprovals
            .Where(approval => approval.ControlProjectId == id || approval.InitialProjectId == id)
            .Select(approval => approval.Id)
            .Distinct()
            .CountAsync(cancellationToken);

        return new ProjectApprovalCounts(initialCount, controlCount, distinctControlOrInitialCount);
    }

    /// <summary>
    /// Returns a query that has not run yet, so callers can add ordering, paging and projection and
    /// EF can send it all as one SQL query.
    /// </summary>
    private IQueryable<Domain.Model.ProductApproval> BuildProductApprovalQuery(int id, string type)
    {
        // The match is exact and case-sensitive, so null, "Control" or any other value falls to
        // the last branch and matches either link.
        return type switch
        {
            "control" => dbContext.ProductApprovals.Where(approval => approval.ControlProjectId == id),
            "initial" => dbContext.ProductApprovals.Where(approval => approval.InitialProjectId == id),
            _ => dbContext.ProductApprovals.Where(approval => approval.ControlProjectId == id || approval.InitialProjectId == id)
        };
    }
}
