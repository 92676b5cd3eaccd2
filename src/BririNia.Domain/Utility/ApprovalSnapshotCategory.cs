/*
 * Approval snapshot categories: Type, ProductGroup and CprGroup, numbered zero to two.
 */
namespace BririNia.Domain.Utility;

public enum ApprovalSnapshotCategory
{
    Type,
    ProductGroup,
    CprGroup
}
