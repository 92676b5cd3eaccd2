/*
 * The ids passed to GetReferenceStateAsync. Product and type are required; the other ids are
 * optional.
 */
namespace BririNia.Application.Features.FollowUps;

public sealed record FollowUpReferenceRequest(int ProductId, int TypeId, int? ManufacturerId, int? OfficerId, int? ResultId);
