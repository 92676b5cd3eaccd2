/*
 * One column filter for the person approval page: a field, an operator and an optional text value.
 * Sort fields have their own enum.
 */
using BririNia.Application.Common.ListPages;

namespace BririNia.Application.Features.PersonApprovals;

public class PersonApprovalListFilter
{
    public PersonApprovalListFilterField Field { get; set; }
    public ApprovalListFilterOperator Operator { get; set; }
    public string? Value { get; set; }
}

public enum PersonApprovalListFilterField
{
    Code,
    Name,
    Employer,
    Country,
    Discipline,
    Standard,
    Status,
    Issued,
    ValidFrom,
    ValidTo,
    Revised,
    Revoked,
    Missing
}

/// <summary>
/// Unlike the filter enum, this enum adds Scope and moves Status to the end. From Scope on, the
/// numeric values differ: Standard is 5 as a filter field but 6 as a sort field.
/// </summary>
public enum PersonApprovalListSortField
{
    Code,
    Name,
    Employer,
    Country,
    Discipline,
    Scope,
    Standard,
    Issued,
    ValidFrom,
    ValidTo,
    Revised,
    Revoked,
    Missing,
    Status
}
