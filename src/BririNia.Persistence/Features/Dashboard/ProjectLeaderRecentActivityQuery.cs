/*
 * Lists the five approvals most recently touched by audit events among those the current employee
 * is tied to. BuildRecentActivityQuery builds one database query: it picks the approvals linked to
 * the employee, finds each one's latest audit date across its own row and its document rows, and
 * keeps the newest five. GetRecentActivityAsync runs that query and copies each row into the
 * public result record.
 */
using BririNia.Application.Authentication;
using BririNia.Application.Features.Dashboard;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Features.ProductApprovals;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Dashboard;

public sealed class ProjectLeaderRecentActivityQuery(CertContext dbContext) : IProjectLeaderRecentActivityQuery
{
    /// <summary>
    /// Applied after sorting, so it keeps the five newest rows rather than any five.
    /// </summary>
    private const int MaxItems = 5;
    private const string ApprovalsTable = "Approvals";
    /// <summary>
    /// Audit rows for this table and the next one have composite keys that start with the approval
    /// id and a comma, so they are matched by prefix below.
    /// </summary>
    private const string DocumentsTable = "Documents";
    private const string ApprovalDocumentsTable = "ApprovalDocuments";

    public async Task<List<ProjectLeaderRecentActivityRow>> GetRecentActivityAsync(CurrentEmployeeContext userContext, CancellationToken cancellationToken)
    {
        // The whole query runs in the database here; only the mapping to the result record happens
        // in memory.
        var items = await BuildRecentActivityQuery(userContext).ToListAsync(cancellationToken);

        return items
            .Select(item => new ProjectLeaderRecentActivityRow(
                item.ApprovalId,
                item.ApprovalTypeCode,
                item.ApprovalNumber,
                item.ApprovalName,
                item.OccurredAtUtc,
                item.Context))
            .ToList();
    }

    /// <summary>
    /// Returns an unexecuted query, so nothing reaches the database until the caller enumerates it.
    /// </summary>
    internal IQueryable<ProjectLeaderRecentActivityDatabaseRow> BuildRecentActivityQuery(CurrentEmployeeContext userContext)
    {
        var employeeId = userContext.EmployeeId;
        var portfolioAccess = RevisionPortfolioAccess.For(userContext);
        // The same routed source feeds both the access-scope subquery and the main filter.
        var routedApprovals = dbContext.ProductApprovals
            .AsNoTracking()
            .ApplyRevisionPortfolioRouting();
        var accessibleApprovalIds = routedApprovals
            .ApplyRevisionPortfolioAccessScope(dbContext.Projects.AsNoTracking(), portfolioAccess)
            .Select(approval => approval.Id);

        // An approval officer matches without the portfolio scope check. Revision officers and
        // project managers also need the approval id in accessibleApprovalIds, which becomes a
        // subquery. When several roles match, the context prefers RevisionOfficer, then
        // ProjectLeader, then ApprovalOfficer. For example, an employee who is both approval
        // officer and revision officer gets RevisionOfficer.
        var approvalRows = routedApprovals
            .Where(approval => approval.ApprovalOfficerId == employeeId ||
                               (accessibleApprovalIds.Contains(approval.Id) &&
                                (approval.RevisionOfficerId == employeeId ||
                                 (approval.ControlProject != null && approval.ControlProject.ProjectManagerId == employeeId))))
            .Select(approval => new
            {
                approval.Id,
                ApprovalTypeCode = approval.ApprovalType != null ? approval.ApprovalType.Code : null,
                ApprovalNumber = approval.Number,
                ApprovalName = approval.Name,
                Context = approval.RevisionOfficerId == employeeId
                    ? ProjectLeaderRecentActivityContext.RevisionOfficer
                    : approval.ControlProject != null && approval.ControlProject.ProjectManagerId == employeeId
                        ? ProjectLeaderRecentActivityContext.ProjectLeader
                        : ProjectLeaderRecentActivityContext.ApprovalOfficer
            });

        var auditEvents = dbContext.AuditEvents
            .AsNoTracking();

        // Approval 42 matches the key "42" in Approvals and "42,7" in the document tables, but not
        // "420,7". Max over the nullable cast yields null when an approval has no audit events,
        // and those approvals are dropped. Ties on the date are broken by approval id to keep the
        // order stable.
        return approvalRows
            .Select(approval => new
            {
                approval.Id,
                approval.ApprovalTypeCode,
                approval.ApprovalNumber,
                approval.ApprovalName,
                approval.Context,
                OccurredAtUtc = auditEvents
                    .Where(auditEvent => auditEvent.TableName == ApprovalsTable && auditEvent.PrimaryKey == approval.Id.ToString())
                    .Select(auditEvent => auditEvent.CreatedDate)
                    .Concat(auditEvents
                        .Where(auditEvent => auditEvent.TableName == DocumentsTable && EF.Functions.Like(auditEvent.PrimaryKey, approval.Id.ToString() + ",%"))
                        .Select(auditEvent => auditEvent.CreatedDate))
                    .Concat(auditEvents
                        .Where(auditEvent => auditEvent.TableName == ApprovalDocumentsTable && EF.Functions.Like(auditEvent.PrimaryKey, approval.Id.ToString() + ",%"))
                        .Select(auditEvent => auditEvent.CreatedDate))
                    .Max(createdDate => (DateTime?)createdDate)
            })
            .Where(item => item.OccurredAtUtc != null)
            .Select(item => new ProjectLeaderRecentActivityDatabaseRow
            {
                ApprovalId = item.Id,
                ApprovalTypeCode = item.ApprovalTypeCode,
                ApprovalNumber = item.ApprovalNumber,
                ApprovalName = item.ApprovalName,
                OccurredAtUtc = item.OccurredAtUtc.Value,
                Context = item.Context
            })
            .OrderByDescending(item => item.OccurredAtUtc)
            .ThenBy(item => item.ApprovalId)
            .Take(MaxItems);
    }
}
