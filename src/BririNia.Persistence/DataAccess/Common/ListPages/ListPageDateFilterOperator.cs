/*
 * Lists the comparisons a date filter on a list page can choose from: equality, negation,
 * emptiness, and before or after bounds.
 */
namespace BririNia.Persistence.DataAccess.Common.ListPages
{
    public enum ListPageDateFilterOperator
    {
        Equals,
        Is,
        Not,
        IsEmpty,
        IsNotEmpty,
        After,
        OnOrAfter,
        Before,
        OnOrBefore,
    }
}
