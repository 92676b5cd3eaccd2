/*
 * Init-only data holder for one recent-activity database row, pairing an approval's identity with
 * its time and context.
 */
using BririNia.Application.Features.Dashboard;

namespace BririNia.Persistence.Features.Dashboard;

internal sealed class ProjectLeaderRecentActivityDatabaseRow
{
    public int ApprovalId { get; init; }
    /// <summary>
    /// Has no empty-string default, unlike number and name.
    /// </summary>
    public string ApprovalTypeCode { get; init; }
    public string ApprovalNumber { get; init; } = string.Empty;
    public string ApprovalName { get; init; } = string.Empty;
    public DateTime OccurredAtUtc { get; init; }
    public ProjectLeaderRecentActivityContext Context { get; init; }
}
