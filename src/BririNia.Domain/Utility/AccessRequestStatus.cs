/*
 * The decision on an access request: pending, approved or rejected, numbered 0 to 2.
 */
namespace BririNia.Domain.Utility;

public enum AccessRequestStatus
{
    Pending,
    Approved,
    Rejected
}
