/*
 * Approval status ids; only Valid is declared, and it is fixed at one.
 */
namespace BririNia.Domain.Utility;

public enum ApprovalStatusId
{
    Valid = 1
}
