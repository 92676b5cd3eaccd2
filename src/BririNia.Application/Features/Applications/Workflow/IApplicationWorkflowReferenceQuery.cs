/*
 * Looks up the reference data that workflow actions are checked against: whether a company exists,
 * whether an employee is an active Sic, an approval's type and holder, and the eligible research
 * leaders.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Applications.Workflow;

public interface IApplicationWorkflowReferenceQuery
{
    Task<bool> CompanyExistsAsync(int companyId, CancellationToken cancellationToken);

    Task<bool> IsActiveSicAsync(int employeeId, CancellationToken cancellationToken);

    /// <summary>
    /// The result is nullable, so callers handle an unknown approval id.
    /// </summary>
    Task<ApplicationApprovalReference?> GetApprovalAsync(int approvalId, CancellationToken cancellationToken);

    Task<IReadOnlyList<EligibleApplicationResearchLeader>> ResearchLeadersAsync(CancellationToken cancellationToken);
}

public sealed record ApplicationApprovalReference(int Id, ApprovalTypeId ApprovalTypeId, int? HolderId);
