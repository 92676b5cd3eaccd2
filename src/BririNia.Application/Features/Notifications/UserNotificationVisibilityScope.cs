/*
 * A required employee id plus revision portfolio access, which defaults to a newly constructed
 * instance.
 */
using BririNia.Application.Features.ProductApprovals;

namespace BririNia.Application.Features.Notifications;

public sealed record UserNotificationVisibilityScope
{
    public required int EmployeeId { get; init; }
    public RevisionPortfolioAccess RevisionPortfolioAccess { get; init; } = new();
}
