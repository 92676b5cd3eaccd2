/*
 * The review metadata to set on an application: approval type, specialist areas and product group
 * ids.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Applications;

public sealed class ApplicationReviewMetadataPatchDto
{
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public string? SpecialistAreas { get; set; }
    public List<int> ProductGroupIds { get; set; } = [];
}
