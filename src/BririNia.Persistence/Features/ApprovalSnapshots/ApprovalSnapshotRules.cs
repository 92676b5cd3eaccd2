/*
 * Shared query rules and constants for approval snapshots: the approval types grouped as
 * product-group approvals, two group-name constants, a filter deciding which snapshots are
 * counted, and a row shape carrying a snapshot date, type, optional group and approval per group.
 */
namespace BririNia.Persistence.Features.ApprovalSnapshots;

using System;
using System.Linq;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model.Entities;

internal static class ApprovalSnapshotRules
{
  internal static readonly ApprovalTypeId[] ProductGroupApprovalTypeIds =
  [
      ApprovalTypeId.CeForSingleProducts,
      ApprovalTypeId.CeForGroupOfProducts,
  ];

  internal const string MissingProductGroupName = "Uten produktgruppe";
  internal const string MissingCprGroupName = "Uten CPR-gruppe";

  /// <summary>
  /// A snapshot counts only if its status is Valid and its issue date is set and earlier than one
  /// month after the snapshot date. Approvals issued two weeks after the snapshot date are
  /// included, while those issued a month or more after, or with no issue date, are excluded.
  /// </summary>
  internal static IQueryable<ApprovalSnapshot> WhereCountable(this IQueryable<ApprovalSnapshot> snapshots) =>
      snapshots.Where(snapshot =>
          snapshot.ApprovalStatusId == (int)ApprovalStatusId.Valid &&
          snapshot.IssuedDate.HasValue &&
          snapshot.IssuedDate.Value < snapshot.SnapshotDate.AddMonths(1));

  internal sealed class LegacyGroupRow
  {
    public DateTime SnapshotDate { get; init; }
    public ApprovalTypeId ApprovalTypeId { get; init; }
    public int? GroupId { get; init; }
    public int ApprovalId { get; init; }
    public string GroupName { get; init; } = string.Empty;
  }
}
