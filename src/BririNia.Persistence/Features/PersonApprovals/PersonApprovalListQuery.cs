/*
 * Reads person approvals from the database without change tracking and returns them either as one
 * full list or as a single sorted page with a total count. Both paths narrow the same query in
 * steps (status, discipline, then text search) and project it to row objects. The full-list path
 * applies the whole search string once and orders by code. The paged path normalizes its
 * parameters first, searches token by token, then applies column filters, counts, sorts and pages.
 * Only the paged path fills in each row's Scope text, with a second query after the page is
 * loaded.
 */
using System.Linq.Expressions;
using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.PersonApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.DataAccess.Common.ListPages;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.PersonApprovals;

public sealed partial class PersonApprovalListQuery : IPersonApprovalListQuery
{
    /// <summary>
    /// Injected context; every query here reads through it, and the scope sort and scope lookups
    /// build subqueries from it, so those methods cannot be static.
    /// </summary>
    private readonly CertContext _dbContext;

    public PersonApprovalListQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// Returns every matching approval in one list, ordered by code ascending, with Scope left
    /// unset. The search string is matched as one piece of text, not split into tokens as the paged
    /// path does.
    /// </summary>
    public async Task<IEnumerable<PersonApprovalListDto>> GetPersonApprovalsAsync(string search, int status, int? disciplineId, CancellationToken cancellationToken)
    {
        // AsNoTracking fits here because the entities are only read and projected, never saved.
        IQueryable<PersonApproval> query = _dbContext.PersonApprovals.AsNoTracking();

        query = ApplyStatusFilter(query, status);
        query = ApplySearchFilter(query, search);
        query = ApplyDisciplineFilter(query, disciplineId);

        // The projection stays an expression, so the whole select runs in SQL and no entities are
        // loaded.
        return await GetPersonApprovalsProjectedQuery(query).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Builds one page. The order is fixed: coarse filters, quick search, column filters, count,
    /// sort, page, then scopes. Each filter step adds a Where clause, so all conditions must hold
    /// together.
    /// </summary>
    public async Task<PersonApprovalListPageDto> GetPersonApprovalsPageAsync(PersonApprovalListPageParams parameters, CancellationToken cancellationToken = default)
    {
        PersonApprovalListPageFilters filters = NormalizeListPageFilters(parameters);
        IQueryable<PersonApproval> query = _dbContext.PersonApprovals.AsNoTracking();

        query = ApplyStatusFilter(query, filters.Status);
        query = ApplyDisciplineFilter(query, filters.DisciplineId);
        // Captures the query after the status and discipline filters but before any search token.
        // The scope subquery in ApplyQuickSearchAsync then looks only at approvals in that
        // filtered set.
        IQueryable<PersonApproval> baseQuery = query;
        query = await ApplyQuickSearchAsync(query, baseQuery, filters.Search, cancellationToken);
        query = ApplyColumnFilters(query, filters.ColumnFilters);

        // The count runs on the fully filtered but unsorted query, so TotalCount covers all pages,
        // not just the one returned.
        int totalCount = await query.CountAsync(cancellationToken);
        // With no matches the method returns at once and skips the sort, page and scope queries
        // entirely.
        if (totalCount == 0)
        {
            return new PersonApprovalListPageDto
            {
                Rows = new List<PersonApprovalListDto>(),
                TotalCount = totalCount,
                PageIndex = filters.PageIndex,
                PageSize = filters.PageSize
            };
        }

        // PageIndex is zero-based. For example, PageIndex 2 with PageSize 25 skips 50 rows and
        // takes rows 51 to 75. Paging comes after sorting so that each page is a stable slice.
        IQueryable<PersonApproval> pagedQuery = ApplySort(query, filters.SortField, filters.SortDescending)
            .Skip(filters.PageIndex * filters.PageSize)
            .Take(filters.PageSize);

        List<PersonApprovalListRow> rows = await GetPersonApprovalPageRowsQuery(pagedQuery).ToListAsync(cancellationToken);
        // Rows are converted in memory with the compiled form of the same mapping the full-list
        // path uses in SQL.
        List<PersonApprovalListDto> approvals = rows.Select(ToPersonApprovalListDto).ToList();

        // The list can still be empty here when totalCount is above zero but PageIndex points past
        // the last page. In that case the scope query is skipped.
        if (approvals.Count > 0)
        {
            await AttachScopeValuesAsync(approvals.Select(approval => approval.Id).ToArray(), approvals, cancellationToken);
        }

        return new PersonApprovalListPageDto
        {
            Rows = approvals,
            TotalCount = totalCount,
            PageIndex = filters.PageIndex,
            PageSize = filters.PageSize
        };
    }

    /// <summary>
    /// A status of zero or below means no status filter. Any positive value must match
    /// ApprovalStatusId exactly.
    /// </summary>
    private static IQueryable<PersonApproval> ApplyStatusFilter(IQueryable<PersonApproval> query, int status)
    {
        return status > 0 ? query.Where(approval => approval.ApprovalStatusId == status) : query;
    }

    /// <summary>
    /// A null normalized search leaves the query unchanged. Otherwise an approval matches when the
    /// number, the name or the employer's name contains the text. The explicit null checks keep
    /// approvals with no employer or no employer name from matching on that field.
    /// </summary>
    private static IQueryable<PersonApproval> ApplySearchFilter(IQueryable<PersonApproval> query, string? search)
    {
        var normalizedSearch = ListPageQueryHelpers.NormalizeSearch(search);
        return normalizedSearch is null
            ? query
            : query.Where(approval =>
                approval.Number.Contains(normalizedSearch) ||
                approval.Name.Contains(normalizedSearch) ||
                (approval.Employer != null && approval.Employer.Name != null && approval.Employer.Name.Contains(normalizedSearch)));
    }

    private static IQueryable<PersonApproval> ApplyDisciplineFilter(IQueryable<PersonApproval> query, int? disciplineId)
    {
        // Delegates to the WhereDiscipline extension. How a null disciplineId is handled is
        // decided there.
        return query.WhereDiscipline(disciplineId);
    }

    /// <summary>
    /// Turns the raw page parameters into one immutable record and throws ArgumentNullException
    /// when parameters is null. Search and each column filter value are normalized through the
    /// shared helpers. Sorting is descending only when SortDirection is exactly Desc; every other
    /// value sorts ascending.
    /// </summary>
    private static PersonApprovalListPageFilters NormalizeListPageFilters(PersonApprovalListPageParams parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);

        return new PersonApprovalListPageFilters(
            parameters.Status,
            parameters.DisciplineId,
            ListPageQueryHelpers.NormalizeSearch(parameters.Search),
            parameters.Filters
                .Select(filter => new PersonApprovalListFilter
                {
                    Field = filter.Field,
                    Operator = filter.Operator,
                    Value = ListPageQueryHelpers.NormalizeFilterValue(filter.Value)
                })
                .ToList(),
            parameters.PageIndex,
            parameters.PageSize,
            parameters.SortField,
            parameters.SortDirection == ListPageSortDirection.Desc);
    }

    // Each token matches the number, the name, the employer or a scope of an approval of the filtered set.
    private async Task<IQueryable<PersonApproval>> ApplyQuickSearchAsync(
        IQueryable<PersonApproval> query,
        IQueryable<PersonApproval> baseQuery,
        string? search,
        CancellationToken cancellationToken)
    {
        // Each token adds its own Where clause, so an approval must match every token. Each token
        // also costs one extra database round trip to collect scope matches.
        foreach (var token in ListPageQueryHelpers.SplitSearchTokens(search))
        {
            // Scope-name matches are fetched as a list of approval IDs first, because a scope
            // belongs to a separate table. The list is then used inside the main query's condition
            // through Contains.
            var scopeMatchIds = await _dbContext.PersonApprovalScopes
                .AsNoTracking()
                .Where(scope =>
                    scope.Scope.Name != null && scope.Scope.Name.Contains(token) &&
                    baseQuery.Any(approval => approval.Id == scope.PersonApprovalId))
                .Select(scope => scope.PersonApprovalId)
                .Distinct()
                .ToListAsync(cancellationToken);

            query = query.Where(approval =>
                approval.Number.Contains(token) ||
                approval.Name.Contains(token) ||
                (approval.Employer != null && approval.Employer.Name != null && approval.Employer.Name.Contains(token)) ||
                scopeMatchIds.Contains(approval.Id));
        }

        return query;
    }

    /// <summary>
    /// Filters are applied one after another, so all of them must hold. A field not listed in the
    /// switch leaves the query unchanged.
    /// </summary>
    private static IQueryable<PersonApproval> ApplyColumnFilters(
        IQueryable<PersonApproval> query,
        IReadOnlyCollection<PersonApprovalListFilter> filters)
    {
        foreach (var filter in filters)
        {
            // Text columns and date columns go through different helpers because their allowed
            // operators differ. A filter whose operator does not fit its column is dropped, not
            // rejected.
            query = filter.Field switch
            {
                PersonApprovalListFilterField.Code => ApplyTextFilter(query, filter, approval => approval.Number),
                PersonApprovalListFilterField.Name => ApplyTextFilter(query, filter, approval => approval.Name),
                PersonApprovalListFilterField.Employer => ApplyTextFilter(query, filter, approval => approval.Employer != null ? approval.Employer.Name : null),
                PersonApprovalListFilterField.Country => ApplyTextFilter(query, filter, approval => approval.CertifiedPerson.Country != null ? approval.CertifiedPerson.Country.Name : null),
                PersonApprovalListFilterField.Discipline => ApplyTextFilter(
                    query,
                    filter,
                    approval => approval.ApprovalDiscipline != null ? approval.ApprovalDiscipline.Name : approval.Standard != null && approval.Standard.ApprovalDiscipline != null ? approval.Standard.ApprovalDiscipline.Name : null),
                PersonApprovalListFilterField.Standard => ApplyTextFilter(query, filter, approval => approval.Standard != null ? approval.Standard.Name : null),
                PersonApprovalListFilterField.Status => ApplyTextFilter(query, filter, approval => approval.ApprovalStatus.Name),
                PersonApprovalListFilterField.Issued => ApplyDateFilter(query, filter, approval => approval.IssuedDate),
                PersonApprovalListFilterField.ValidFrom => ApplyDateFilter(query, filter, approval => approval.RevisedDate),
                PersonApprovalListFilterField.ValidTo => ApplyDateFilter(query, filter, approval => approval.ValidToDate),
                PersonApprovalListFilterField.Revised => ApplyDateFilter(query, filter, approval => approval.RevisedDate),
                PersonApprovalListFilterField.Revoked => ApplyDateFilter(query, filter, approval => approval.RevocedDate),
                PersonApprovalListFilterField.Missing => ApplyDateFilter(query, filter, approval => approval.MissingInvoiceInfoDate),
                _ => query
            };
        }

        return query;
    }

    /// <summary>
    /// Applies the filter only when its operator maps to a text operator. Otherwise, for example
    /// with After on the Name column, the query comes back unchanged.
    /// </summary>
    private static IQueryable<PersonApproval> ApplyTextFilter(
        IQueryable<PersonApproval> query,
        PersonApprovalListFilter filter,
        Expression<Func<PersonApproval, string?>> selector)
    {
        return ToTextFilterOperator(filter.Operator) is { } textOperator
            ? ListPageQueryHelpers.ApplyTextFilter(query, textOperator, filter.Value, selector)
            : query;
    }

    /// <summary>
    /// Applies the filter only when its operator maps to a date operator. Contains, for example,
    /// maps to null, so a Contains filter on a date column is ignored.
    /// </summary>
    private static IQueryable<PersonApproval> ApplyDateFilter(
        IQueryable<PersonApproval> query,
        PersonApprovalListFilter filter,
        Expression<Func<PersonApproval, DateTime?>> selector)
    {
        return ToDateFilterOperator(filter.Operator) is { } dateOperator
            ? ListPageQueryHelpers.ApplyDateFilter(query, dateOperator, filter.Value, selector)
            : query;
    }

    /// <summary>
    /// Equals and Is both become an exact match, and Not becomes DoesNotEqual. Operators that only
    /// make sense for dates, such as Before, return null.
    /// </summary>
    private static ListPageFilterOperator? ToTextFilterOperator(
        ApprovalListFilterOperator filterOperator)
    {
        return filterOperator switch
        {
            ApprovalListFilterOperator.Contains => ListPageFilterOperator.Contains,
            ApprovalListFilterOperator.Equals or ApprovalListFilterOperator.Is => ListPageFilterOperator.Equals,
            ApprovalListFilterOperator.Not => ListPageFilterOperator.DoesNotEqual,
            ApprovalListFilterOperator.IsEmpty => ListPageFilterOperator.IsEmpty,
            ApprovalListFilterOperator.IsNotEmpty => ListPageFilterOperator.IsNotEmpty,
            _ => null
        };
    }

    /// <summary>
    /// Maps one-to-one onto the date operators. Unlike the text mapping, Equals and Is stay
    /// distinct here. Only Contains, and any other unlisted value, returns null.
    /// </summary>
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

    /// <summary>
    /// Chooses the ordering for the page. Every branch ends with Id as the final key, so rows with
    /// equal sort values keep the same order from one page to the next. An unknown field falls back
    /// to the code sort.
    /// </summary>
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
            PersonApprovalListSortField.ValidTo => ApplySimpleSort(query, approval => approval.ValidToDate, sortDescending),
            PersonApprovalListSortField.Revised => ApplySimpleSort(query, approval => approval.RevisedDate, sortDescending),
            PersonApprovalListSortField.Revoked => ApplySimpleSort(query, approval => approval.RevocedDate, sortDescending),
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
        // The Id selector is passed to the shared helper as its final argument, next to the chosen
        // key and direction.
        return ListPageQueryHelpers.ApplySort(query, keySelector, sortDescending, approval => approval.Id);
    }

    /// <summary>
    /// Approvals without a missing-invoice date always sort last, in both directions. The first
    /// key, date == null, is false for dated rows, and false orders before true. Only the date key
    /// itself is reversed when sorting descending.
    /// </summary>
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

    /// <summary>
    /// Sorts by code length first, then by the code text. Ascending, "A9" comes before "A10"
    /// because length 2 is less than 3, even though a plain string compare would put "A10" first.
    /// Descending reverses both keys.
    /// </summary>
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

    /// <summary>
    /// Builds correlated subqueries over the scope table. Approvals that have at least one scope
    /// come first in both directions. Within that group, ordering uses the alphabetically first
    /// scope name of each approval.
    /// </summary>
    private IOrderedQueryable<PersonApproval> ApplyScopeSort(IQueryable<PersonApproval> query, bool sortDescending)
    {
        // The selector is written once and reused in both branches. The cast gives the lambda an
        // expression type so it can be passed to ThenBy and ThenByDescending.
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

    /// <summary>
    /// Projects only the columns the list shows, flattening related names into strings. Null checks
    /// on optional relations yield null rather than excluding the approval. Scope is not part of
    /// this projection; the paged path adds it afterwards.
    /// </summary>
    private static IQueryable<PersonApprovalListRow> GetPersonApprovalPageRowsQuery(IQueryable<PersonApproval> query)
    {
        return query.Select(approval => new PersonApprovalListRow
        {
            Id = approval.Id,
            Number = approval.Number,
            Name = approval.Name,
            CertifiedPersonId = approval.CertifiedPersonId,
            Employer = approval.Employer != null ? approval.Employer.Name : null,
            Country = approval.CertifiedPerson.Country != null ? approval.CertifiedPerson.Country.Name : null,
            Discipline = approval.ApprovalDiscipline != null
                ? approval.ApprovalDiscipline.Name
                : approval.Standard != null && approval.Standard.ApprovalDiscipline != null
                    ? approval.Standard.ApprovalDiscipline.Name
                    : null,
            Standard = approval.Standard != null ? approval.Standard.Name : null,
            ApprovalStatusId = approval.ApprovalStatusId,
            Status = approval.ApprovalStatus.Name,
            IssuedDate = approval.IssuedDate,
            RevisedDate = approval.RevisedDate,
            ValidToDate = approval.ValidToDate,
            RevocedDate = approval.RevocedDate,
            MissingInvoiceInfo = approval.MissingInvoiceInfo,
            MissingInvoiceInfoDate = approval.MissingInvoiceInfoDate
        });
    }

    private static IQueryable<PersonApprovalListDto> GetPersonApprovalsProjectedQuery(IQueryable<PersonApproval> query)
    {
        // Always orders by code ascending. It then composes the row projection with the ToListDto
        // expression, so both mappings translate into a single SQL select.
        return GetPersonApprovalPageRowsQuery(ApplyCodeSort(query, sortDescending: false)).Select(ToListDto);
    }

    /// <summary>
    /// Kept as an expression tree so the full-list path can use it inside a query. The compiled
    /// copy below serves the paged path in memory, which keeps the two mappings from drifting
    /// apart.
    /// </summary>
    private static readonly Expression<Func<PersonApprovalListRow, PersonApprovalListDto>> ToListDto = row => new PersonApprovalListDto
    {
        Id = row.Id,
        Number = row.Number,
        Name = row.Name,
        CertifiedPersonId = row.CertifiedPersonId,
        Employer = row.Employer,
        Country = row.Country,
        Discipline = row.Discipline,
        Standard = row.Standard,
        ApprovalStatusId = row.ApprovalStatusId,
        Status = row.Status,
        IssuedDate = row.IssuedDate,
        RevisedDate = row.RevisedDate,
        ValidToDate = row.ValidToDate,
        RevocedDate = row.RevocedDate,
        MissingInvoiceInfo = row.MissingInvoiceInfo,
        MissingInvoiceInfoDate = row.MissingInvoiceInfoDate
    };

    /// <summary>
    /// Compiled once when the class is initialized and shared by all instances.
    /// </summary>
    private static readonly Func<PersonApprovalListRow, PersonApprovalListDto> ToPersonApprovalListDto = ToListDto.Compile();

    /// <summary>
    /// Loads the scope names for all approvals on the page with one query instead of one per
    /// approval. It then writes a single joined label onto each matching DTO.
    /// </summary>
    private async Task AttachScopeValuesAsync(
        IReadOnlyCollection<int> approvalIds,
        List<PersonApprovalListDto> approvals,
        CancellationToken cancellationToken)
    {
        var scopeRows = await _dbContext.PersonApprovalScopes
            .AsNoTracking()
            .Where(scope => approvalIds.Contains(scope.PersonApprovalId))
            .Select(scope => new PersonApprovalScopeLabelRow(scope.PersonApprovalId, scope.Scope.Name))
            .ToListAsync(cancellationToken);

        // For each approval, blank names are dropped and duplicates removed (case-sensitively),
        // and the rest are sorted ignoring case and joined with ", ". For example, "Welding", "",
        // "assembly", "Welding" becomes "assembly, Welding". If every name is blank, the label is
        // an empty string.
        var scopesById = scopeRows
            .GroupBy(scope => scope.PersonApprovalId)
            .ToDictionary(
                group => group.Key,
                group => string.Join(", ", group
                    .Select(scope => scope.ScopeName)
                    .Where(scopeName => !string.IsNullOrWhiteSpace(scopeName))
                    .Distinct()
                    .OrderBy(scopeName => scopeName, StringComparer.OrdinalIgnoreCase)));

        // Approvals with no scope rows are absent from the dictionary, so their Scope property is
        // left as it was.
        foreach (var approval in approvals)
        {
            if (scopesById.TryGetValue(approval.Id, out var scope))
                approval.Scope = scope;
        }
    }

    /// <summary>
    /// Lightweight pair of approval ID and scope name, used only for the grouping above.
    /// </summary>
    private readonly record struct PersonApprovalScopeLabelRow(int PersonApprovalId, string ScopeName);

    /// <summary>
    /// Holds the normalized page parameters, so the rest of the paged path never reads the raw
    /// parameters again.
    /// </summary>
    private sealed record PersonApprovalListPageFilters(
        int Status,
        int? DisciplineId,
        string? Search,
        IReadOnlyCollection<PersonApprovalListFilter> ColumnFilters,
        int PageIndex,
        int PageSize,
        PersonApprovalListSortField SortField,
        bool SortDescending);

    /// <summary>
    /// Intermediate shape for the SQL projection. It holds the same values as the list DTO except
    /// Scope. Number and Name default to empty strings.
    /// </summary>
    private sealed class PersonApprovalListRow
    {
        public int Id { get; init; }
        public string Number { get; init; } = string.Empty;
        public string Name { get; init; } = string.Empty;
        public int CertifiedPersonId { get; init; }
        public string? Employer { get; init; }
        public string? Country { get; init; }
        public string? Discipline { get; init; }
        public string? Standard { get; init; }
        public int ApprovalStatusId { get; init; }
        public string? Status { get; init; }
        public DateTime? IssuedDate { get; init; }
        public DateTime? RevisedDate { get; init; }
        public DateTime? ValidToDate { get; init; }
        public DateTime? RevocedDate { get; init; }
        public bool MissingInvoiceInfo { get; init; }
        public DateTime? MissingInvoiceInfoDate { get; init; }
    }
}
