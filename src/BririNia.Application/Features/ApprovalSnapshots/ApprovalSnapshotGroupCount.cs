/*
 * One snapshot count for a date, category, approval type and group; GroupId is nullable.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ApprovalSnapshots;

public sealed record ApprovalSnapshotGroupCount(
    DateTime SnapshotDate,
    ApprovalSnapshotCategory Category,
    ApprovalTypeId ApprovalTypeId,
    int? GroupId,
    string GroupName,
    int Count);
