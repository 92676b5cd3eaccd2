/*
 * Comparison operators for filters on the approval list page.
 */
namespace BririNia.Application.Common.ListPages;

public enum ApprovalListFilterOperator
{
    Contains,
    Equals,
    Is,
    Not,
    IsEmpty,
    IsNotEmpty,
    After,
    OnOrAfter,
    Before,
    OnOrBefore
}
