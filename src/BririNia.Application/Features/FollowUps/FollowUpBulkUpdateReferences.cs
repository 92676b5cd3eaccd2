/*
 * The result of IFollowUpBulkUpdateQuery.GetReferencesAsync: an optional result type id and
 * fallback result ids keyed by int.
 */
namespace BririNia.Application.Features.FollowUps;

public sealed record FollowUpBulkUpdateReferences(int? ResultTypeId, IReadOnlyDictionary<int, int?> FallbackResultIds);
