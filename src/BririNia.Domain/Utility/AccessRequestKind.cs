/*
 * Three kinds of access request: grant access, revoke access, or change a name.
 */
namespace BririNia.Domain.Utility;

public enum AccessRequestKind
{
    Grant,
    Revoke,
    NameChange
}
