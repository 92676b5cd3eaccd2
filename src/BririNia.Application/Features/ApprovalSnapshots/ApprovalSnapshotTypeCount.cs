/*
 * One snapshot count per snapshot date and approval type.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ApprovalSnapshots;

public sealed record ApprovalSnapshotTypeCount(DateTime SnapshotDate, ApprovalTypeId ApprovalTypeId, int Count);
