/*
 * Reads recently revised and newly issued approvals as untracked, read-only DTO lists, newest
 * first, each built as a single tagged database query. For revisions, product approvals and person
 * approvals are merged into one sequence before sorting and limiting. When a project leader id is
 * given, only product approvals whose control project is managed by that employee are returned.
 * New issues come only from product approvals with one status id, ordered by issue date and then
 * by id. The short overloads call the full ones with no leader filter and the default cancellation
 * token.
 */
using Microsoft.EntityFrameworkCore;
using BririNia.Application.Features.Reports;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.Reports;

public sealed class LatestPublishedApprovalQuery : ILatestPublishedApprovalQuery
{
    private readonly CertContext _context;
    /// <summary>
    /// Only the new-issues query filters on this status id; the revisions query accepts any status.
    /// </summary>
    private const int ValidApprovalStatusId = 1;

    public LatestPublishedApprovalQuery(CertContext context)
    {
        _context = context;
    }

    /// <summary>
    /// With no leader filter, person approvals are included as well as product approvals.
    /// </summary>
    public Task<List<LatestPublishedRevisionDto>> GetLatestPublishedRevisions(int limit = 100)
    {
        return GetLatestPublishedRevisions(limit, projectLeaderEmployeeId: null);
    }

    public async Task<List<LatestPublishedRevisionDto>> GetLatestPublishedRevisions(
        int limit,
        int? projectLeaderEmployeeId,
        CancellationToken cancellationToken = default)
    {
        // Rows with a null RevisedDate are dropped first, which the RevisedDate!.Value projection
        // relies on; a null projectLeaderEmployeeId makes the leader clause true for every row.
        var productQuery = _context.ProductApprovals
            .TagWith("LatestPublishedApprovalQuery.GetLatestPublishedRevisions.Product")
            .AsNoTracking()
            .Where(p => p.RevisedDate != null
                        && (projectLeaderEmployeeId == null
                            || (p.ControlProject != null && p.ControlProject.ProjectManagerId == projectLeaderEmployeeId)))
            .Select(d => new LatestPublishedRevisionDto
            {
                Id = d.Id,
                Number = d.ApprovalType.Code + " " + d.Number,
                HolderName = d.Holder != null ? d.Holder.Name : "",
                RevisedDate = d.RevisedDate!.Value,
                ApprovalId = d.Id,
                ApprovalType = d.Discriminator
            });

        // Starting from the product query means a filtered call returns product approvals only.
        var combinedQuery = productQuery;

        if (!projectLeaderEmployeeId.HasValue)
        {
            // Person approvals are merged in only when no leader filter is given.
            var personQuery = _context.PersonApprovals
                .TagWith("LatestPublishedApprovalQuery.GetLatestPublishedRevisions.Person")
                .AsNoTracking()
                .Where(p => p.RevisedDate != null)
                .Select(d => new LatestPublishedRevisionDto
                {
                    Id = d.Id,
                    Number = d.ApprovalType.Code + " " + d.Number,
                    HolderName = d.CertifiedPerson != null
                        ? (d.CertifiedPerson.FirstName + " " + d.CertifiedPerson.LastName).Trim()
                        : "",
                    RevisedDate = d.RevisedDate!.Value,
                    ApprovalId = d.Id,
                    ApprovalType = d.Discriminator
                });

            // Concat becomes a UNION ALL in SQL, so the sort and limit below act on both sets
            // together.
            combinedQuery = combinedQuery.Concat(personQuery);
        }

        // With limit 100, the newest 100 rows across products and persons are returned, not 100 of
        // each; rows with equal RevisedDate have no further ordering.
        return await combinedQuery
            .OrderByDescending(x => x.RevisedDate)
            .Take(limit)
            .ToListAsync(cancellationToken);
    }

    public Task<List<LatestPublishedNewIssueDto>> GetLatestPublishedNewIssues(int limit = 100)
    {
        return GetLatestPublishedNewIssues(limit, projectLeaderEmployeeId: null);
    }

    public async Task<List<LatestPublishedNewIssueDto>> GetLatestPublishedNewIssues(
        int limit,
        int? projectLeaderEmployeeId,
        CancellationToken cancellationToken = default)
    {
        // Sorting and Take run before the projection, and ThenByDescending(Id) puts the higher id
        // first when two approvals share an IssuedDate.
        var query = _context.ProductApprovals
            .TagWith("LatestPublishedApprovalQuery.GetLatestPublishedNewIssues")
            .AsNoTracking()
            .Where(p => p.IssuedDate != null
                        && p.ApprovalStatusId == ValidApprovalStatusId
                        && (projectLeaderEmployeeId == null
                            || (p.ControlProject != null && p.ControlProject.ProjectManagerId == projectLeaderEmployeeId)))
            .OrderByDescending(p => p.IssuedDate)
            .ThenByDescending(p => p.Id)
            .Take(limit)
            .Select(p => new LatestPublishedNewIssueDto
            {
                ApprovalId = p.Id,
                Number = (p.ApprovalType.Code + " " + p.Number).Trim(),
                HolderName = p.Holder != null ? p.Holder.Name : string.Empty,
                IssuedDate = p.IssuedDate!.Value
            });

        return await query.ToListAsync(cancellationToken);
    }
}
