/*
 * One recent activity: the approval's id, type, number and name, when it happened in UTC, and why
 * it is listed.
 */
namespace BririNia.Application.Features.Dashboard;

public sealed record ProjectLeaderRecentActivityRow(
    int ApprovalId,
    string? ApprovalTypeCode,
    string ApprovalNumber,
    string ApprovalName,
    DateTime OccurredAtUtc,
    ProjectLeaderRecentActivityContext Context);
