/*
 * Intake notification states with fixed stored values: None is 0, Pending is 1 and Sent is 2.
 */
namespace BririNia.Domain.Utility;

public enum PersonApplicationIntakeNotificationState
{
    None = 0,
    Pending = 1,
    Sent = 2
}
