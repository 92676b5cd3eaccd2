/*
 * Describes one person-list filter as a field, an operator and an optional text value, plus the
 * fields a person list can be filtered and sorted by.
 */
using BririNia.Application.Common.ListPages;

namespace BririNia.Application.Features.Persons;

public class PersonListFilter
{
    public PersonListFilterField Field { get; set; }
    public ListPageFilterOperator Operator { get; set; }
    public string? Value { get; set; }
}

public enum PersonListFilterField
{
    FirstName,
    LastName,
    Email,
    PrivateEmail,
    CompanyName,
    ContactCount
}

/// <summary>
/// An unset sort field is LastName, the zero value, while an unset filter field is FirstName.
/// </summary>
public enum PersonListSortField
{
    LastName,
    FirstName,
    Email,
    PrivateEmail,
    CompanyName,
    ContactCount
}
