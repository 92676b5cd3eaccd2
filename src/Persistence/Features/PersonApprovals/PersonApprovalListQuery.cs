using System.Linq.Expressions;
using BririNia.Application.Features.PersonApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.DataAccess.Common.ListPages;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.PersonApprovals;

public sealed partial class PersonApprovalListQuery : IPersonApprovalListQuery
{
    private IOrderedQueryable<PersonApproval> ApplySort(
        IQueryable<PersonApproval> query,
        PersonApprovalListSortField sortField,
        bool sortDescending)
    {
        return sortField switch
        {
            PersonApprovalListSortField.Code => ApplyCodeSort(query, sortDescending),
            PersonApprovalListSortField.Name => ApplySimpleSort(query, approval => approval.Name, sortDescending),
            PersonApprovalListSortField.Employer => ApplySimpleSort(query, approval => approval.Employer != null ? approval.Employer.Name : string.Empty, sortDescending),
            PersonApprovalListSortField.Country => ApplySimpleSort(
                query,
                approval => approval.CertifiedPerson != null && approval.CertifiedPerson.Country != null ? approval.CertifiedPerson.Country.Name : string.Empty,
                sortDescending),
            PersonApprovalListSortField.Discipline => ApplySimpleSort(
                query,
                approval => approval.ApprovalDiscipline != null ? approval.ApprovalDiscipline.Name : approval.Standard != null && approval.Standard.ApprovalDiscipline != null ? approval.Standard.ApprovalDiscipline.Name : string.Empty,
                sortDescending),
            PersonApprovalListSortField.Scope => ApplyScopeSort(query, sortDescending),
            PersonApprovalListSortField.Standard => ApplySimpleSort(query, approval => approval.Standard != null ? approval.Standard.Name : string.Empty, sortDescending),
            PersonApprovalListSortField.Issued => ApplySimpleSort(query, approval => approval.IssuedDate, sortDescending),
            PersonApprovalListSortField.ValidFrom => ApplySimpleSort(query, approval => approval.RevisedDate, sortDescending),
            PersonApprovalListSortField.ValidTo => ApplySimpleSort(query, approval => approval.RevocedDate, sortDescending),
            PersonApprovalListSortField.Revised => ApplySimpleSort(query, approval => approval.RevocedDate, sortDescending),
            PersonApprovalListSortField.Revoked => ApplySimpleSort(query, approval => approval.ValidToDate, sortDescending),
            PersonApprovalListSortField.Missing => ApplyMissingInvoiceInfoDateSort(query, sortDescending),
            PersonApprovalListSortField.Status => ApplySimpleSort(query, approval => approval.ApprovalStatus.Name, sortDescending),
            _ => ApplyCodeSort(query, sortDescending),
        };
    }

    private static IOrderedQueryable<PersonApproval> ApplySimpleSort<TKey>(
        IQueryable<PersonApproval> query,
        Expression<Func<PersonApproval, TKey>> keySelector,
        bool sortDescending)
    {
        return ListPageQueryHelpers.ApplySort(query, keySelector, sortDescending, approval => approval.Id);
    }

    private static IOrderedQueryable<PersonApproval> ApplyMissingInvoiceInfoDateSort(
        IQueryable<PersonApproval> query,
        bool sortDescending)
    {
        return sortDescending
            ? query
                .OrderBy(approval => approval.MissingInvoiceInfoDate == null)
                .ThenByDescending(approval => approval.MissingInvoiceInfoDate)
                .ThenBy(approval => approval.Id)
            : query
                .OrderBy(approval => approval.MissingInvoiceInfoDate == null)
                .ThenBy(approval => approval.MissingInvoiceInfoDate)
                .ThenBy(approval => approval.Id);
    }

    private static IOrderedQueryable<PersonApproval> ApplyCodeSort(IQueryable<PersonApproval> query, bool sortDescending)
    {
        return sortDescending
            ? query
                .OrderByDescending(approval => approval.Number.Length)
                .ThenByDescending(approval => approval.Number)
                .ThenBy(approval => approval.Id)
            : query
                .OrderBy(approval => approval.Number.Length)
                .ThenBy(approval => approval.Number)
                .ThenBy(approval => approval.Id);
    }

    private IOrderedQueryable<PersonApproval> ApplyScopeSort(IQueryable<PersonApproval> query, bool sortDescending)
    {
        var firstScopeNameSelector = (Expression<Func<PersonApproval, string>>)(approval => _dbContext.PersonApprovalScopes
            .Where(scope => scope.PersonApprovalId == approval.Id)
            .OrderBy(scope => scope.Scope.Name)
            .Select(scope => scope.Scope.Name)
            .FirstOrDefault());

        return sortDescending
            ? query
                .OrderByDescending(approval => _dbContext.PersonApprovalScopes.Any(scope => scope.PersonApprovalId == approval.Id))
                .ThenByDescending(firstScopeNameSelector)
                .ThenBy(approval => approval.Id)
            : query
                .OrderByDescending(approval => _dbContext.PersonApprovalScopes.Any(scope => scope.PersonApprovalId == approval.Id))
                .ThenBy(firstScopeNameSelector)
                .ThenBy(approval => approval.Id);
    }
}
