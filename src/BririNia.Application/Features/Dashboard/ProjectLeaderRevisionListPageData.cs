/*
 * One page of revision rows with the total count and per-type counts.
 */
namespace BririNia.Application.Features.Dashboard;

public sealed record ProjectLeaderRevisionListPageData(
    List<RevisionRow> Rows,
    int TotalCount,
    List<ProjectLeaderRevisionApprovalTypeCount> ApprovalTypeCounts);
