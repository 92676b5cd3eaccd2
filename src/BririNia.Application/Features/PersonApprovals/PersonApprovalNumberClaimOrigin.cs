/*
 * Says whether a claimed number was generated or entered manually.
 */
namespace BririNia.Application.Features.PersonApprovals;

public enum PersonApprovalNumberClaimOrigin
{
    Generated,
    Manual
}
