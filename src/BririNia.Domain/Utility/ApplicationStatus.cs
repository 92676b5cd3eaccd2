/*
 * Application statuses; the work queue treats Accepted and Rejected as no longer active.
 */
namespace BririNia.Domain.Utility;

public enum ApplicationStatus
{
    Pending,
    Approved,
    Accepted,
    Rejected
}
