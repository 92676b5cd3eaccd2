/*
 * Latest published revisions and new issues, each with two overloads: one with a default limit of
 * 100 and no cancellation, and one that also takes an optional project leader id.
 */
namespace BririNia.Application.Features.Reports;

public interface ILatestPublishedApprovalQuery
{
    Task<List<LatestPublishedRevisionDto>> GetLatestPublishedRevisions(int limit = 100);

    Task<List<LatestPublishedRevisionDto>> GetLatestPublishedRevisions(
        int limit,
        int? projectLeaderEmployeeId,
        CancellationToken cancellationToken = default);

    Task<List<LatestPublishedNewIssueDto>> GetLatestPublishedNewIssues(int limit = 100);

    Task<List<LatestPublishedNewIssueDto>> GetLatestPublishedNewIssues(
        int limit,
        int? projectLeaderEmployeeId,
        CancellationToken cancellationToken = default);
}
