namespace BririNia.Application.Features.Notifications;

public sealed record UserNotificationVisibilityScope
{
    public required int EmployeeId { get; init; }
}
