/*
 * Builds the head-of-research dashboard home data from three read-only queries on one CertContext:
 * the project leaders under the given head of research, the revision rows, and the priority
 * applications still waiting for a project leader. GetHeadOfResearchDashboardDataAsync runs the
 * queries one after another and wraps the three lists in a HeadOfResearchDashboardHomeData.
 */
using BririNia.Application.Features.Dashboard;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.DataAccess.Common;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
namespace BririNia.Persistence.Features.Dashboard;
public sealed partial class HeadOfResearchDashboardHomeQuery : IHeadOfResearchDashboardHomeQuery
{
    private readonly CertContext _dbContext;
    private readonly DashboardHomeOptions _options;
    private const int PendingExcludedApprovalStatusId = 2;
    private static readonly ApprovalTypeId[] RevisionPortfolioApprovalTypeIds =
    [
        ApprovalTypeId.EthicalRequest,
        ApprovalTypeId.NewOrPhaseExtensionToProject,
        ApprovalTypeId.NewProject,
        ApprovalTypeId.PhaseIExtension,
        ApprovalTypeId.PhaseIIExtension,
        ApprovalTypeId.StartUpApproval,
        ApprovalTypeId.Variation
    ];

    public HeadOfResearchDashboardHomeQuery(CertContext dbContext, IOptions<DashboardHomeOptions> options)
    {
        _dbContext = dbContext;
        _options = options.Value;
    }

    public async Task<HeadOfResearchDashboardHomeData> GetHeadOfResearchDashboardDataAsync(
        DateTime now,
        int employeeId,
        CancellationToken cancellationToken)
    {
        // The queries are awaited one at a time because they share one DbContext, and EF Core does
        // not allow concurrent operations on a single context.
        var projectLeaders = await GetProjectLeadersAsync(employeeId, cancellationToken);
        var revisionRows = await GetHeadOfResearchRevisionRowsAsync(now, employeeId, cancellationToken);

        // Priority applications are verified, active submissions assigned to this head of research
        // that have no project leader assignment yet, with start-up approvals left out. They are
        // ordered oldest first by SubmittedAt. Because of the Any() filter,
        // ProjectLeaderAssignmentCount is always 0 in these rows.
        var priorityApplications = await _dbContext.ApplicationSubmissions
            .WhereVerified()
            .AsNoTracking()
            .WhereExpanded(submission =>
                submission.ApprovalTypeId != ApprovalTypeId.StartUpApproval
                && submission.AssignedHeadOfResearchId == employeeId
                && submission.IsActive()
                && !submission.ProjectLeaderAssignments.Any())
            .OrderBy(submission => submission.SubmittedAt)
            .SelectExpanded(submission => new DashboardPriorityApplicationRow
            {
                Id = submission.Id,
                ApprovalTypeId = submission.ApprovalTypeId,
                ApprovalTypeCode = _dbContext.ApprovalTypes.Where(type => type.Id == submission.ApprovalTypeId).Select(type => type.Code).FirstOrDefault(),
                ApplicantName = submission.ApplicantName().Trim(),
                SubmittedAt = submission.SubmittedAt,
                ProjectLeaderAssignmentCount = submission.ProjectLeaderAssignments.Count
            })
            .ToListAsync(cancellationToken);

        return new HeadOfResearchDashboardHomeData(projectLeaders, revisionRows, priorityApplications);
    }

    private async Task<List<HeadOfResearchProjectLeaderRow>> GetProjectLeadersAsync(
        int headOfResearchId,
        CancellationToken cancellationToken)
    {
        // FormerEmployee != true keeps employees whose flag is false or null. The Role != null
        // test lets rows with no linked role drop out before the name comparison. For example, a
        // leader with FormerEmployee null and the "Prosjektleder" role is kept. The results are
        // sorted by last name, then first name.
        return await _dbContext.Employees
            .AsNoTracking()
            .Where(employee =>
                employee.HeadOfResearchId == headOfResearchId
                && employee.FormerEmployee != true
                && _dbContext.EmployeeRoles.Any(employeeRole =>
                    employeeRole.EmployeeId == employee.Id
                    && employeeRole.Role != null
                    && employeeRole.Role.Name == "Prosjektleder"))
            .OrderBy(employee => employee.LastName)
            .ThenBy(employee => employee.FirstName)
            .SelectExpanded(employee => new HeadOfResearchProjectLeaderRow
            {
                Id = employee.Id,
                Name = PersonNameProjection.FullName(employee).Trim()
            })
            .ToListAsync(cancellationToken);
    }
}
