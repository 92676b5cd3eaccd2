/*
 * Operators a list page filter can apply, from text matching through comparisons to multi-value
 * checks.
 */
namespace BririNia.Application.Common.ListPages;

public enum ListPageFilterOperator
{
    Contains,
    DoesNotContain,
    Equals,
    DoesNotEqual,
    StartsWith,
    EndsWith,
    IsEmpty,
    IsNotEmpty,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual,
    HasMultipleValues
}
