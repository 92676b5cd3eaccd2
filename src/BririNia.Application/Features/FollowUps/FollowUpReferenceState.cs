/*
 * Existence and consistency flags for a FollowUpReferenceRequest, plus an optional default result
 * id.
 */
namespace BririNia.Application.Features.FollowUps;

public sealed record FollowUpReferenceState(
    bool ProductExists,
    bool ManufacturerExists,
    bool ManufacturerBelongsToProduct,
    bool TypeExists,
    bool OfficerExists,
    bool ResultMatchesType,
    int? DefaultResultId);
