/*
 * A product with its manufacturer ids; any entry in that list may be null.
 */
namespace BririNia.Application.Features.FollowUps;

public sealed record FollowUpScheduleProduct(int ProductId, IReadOnlyList<int?> ManufacturerIds);
