using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.PersonApprovals;
using BririNia.Persistence.DataAccess.Common.ListPages;
using PersonEntity = BririNia.Domain.Entities.Person;

namespace BririNia.Persistence.Features.PersonApprovals;

public sealed partial class PersonApprovalListQuery : IPersonApprovalListQuery
{
    private static ListPageDateFilterOperator? ToDateFilterOperator(
        ApprovalListFilterOperator filterOperator)
    {
        return filterOperator switch
        {
            ApprovalListFilterOperator.Equals => ListPageDateFilterOperator.Equals,
            ApprovalListFilterOperator.Is => ListPageDateFilterOperator.Is,
            ApprovalListFilterOperator.Not => ListPageDateFilterOperator.Not,
            ApprovalListFilterOperator.IsEmpty => ListPageDateFilterOperator.IsEmpty,
            ApprovalListFilterOperator.IsNotEmpty => ListPageDateFilterOperator.IsNotEmpty,
            ApprovalListFilterOperator.After => ListPageDateFilterOperator.After,
            ApprovalListFilterOperator.OnOrAfter => ListPageDateFilterOperator.OnOrAfter,
            ApprovalListFilterOperator.Before => ListPageDateFilterOperator.Before,
            ApprovalListFilterOperator.OnOrBefore => ListPageDateFilterOperator.OnOrBefore,
            _ => null
        };
    }
}
