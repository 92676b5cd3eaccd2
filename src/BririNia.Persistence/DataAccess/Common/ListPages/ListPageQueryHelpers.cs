/*
 * Builds the Where and OrderBy expressions that the list pages share, keeping everything inside
 * IQueryable so the database provider can translate it. Text and number filters pick a predicate
 * over (field, value) by operator, and Compose then puts in the caller's field selector and the
 * value. Date filters work differently: they capture a one-day window directly. IsEmpty and
 * IsNotEmpty work without a value. Any other operator with a missing or unparsable value leaves
 * the query unchanged; it does not match nothing.
 */
using System.Globalization;
using System.Linq.Expressions;
using BririNia.Application.Common.ListPages;
using Microsoft.EntityFrameworkCore.Query;

namespace BririNia.Persistence.DataAccess.Common.ListPages;

// The quick search, column filters and sorting that the list pages share.
public static class ListPageQueryHelpers
{
    /// <summary>
    /// A blank search and a lone "*" both mean no search and return null; for example, "  abc "
    /// becomes "abc".
    /// </summary>
    public static string? NormalizeSearch(string? search)
    {
        var trimmed = search?.Trim();
        return string.IsNullOrEmpty(trimmed) || trimmed == "*" ? null : trimmed;
    }

    /// <summary>
    /// Unlike NormalizeSearch, this keeps "*" as a real value.
    /// </summary>
    public static string? NormalizeFilterValue(string? value)
    {
        var trimmed = value?.Trim();
        return string.IsNullOrEmpty(trimmed) ? null : trimmed;
    }

    /// <summary>
    /// A null separator array splits on any white space, and empty entries are dropped, so "a
    /// b\tc" gives three tokens.
    /// </summary>
    public static IReadOnlyList<string> SplitSearchTokens(string? search) =>
        string.IsNullOrWhiteSpace(search)
            ? []
            : search.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);

    public static IQueryable<T> ApplyTextFilter<T>(
        IQueryable<T> query,
        ListPageFilterOperator filterOperator,
        string? value,
        Expression<Func<T, string?>> selector)
    {
        // IsEmpty and IsNotEmpty come before the null-value check because they ignore the value.
        // Any other operator with no value, or an operator not listed here such as GreaterThan,
        // yields null and no filter. The negated operators count a null field as a match.
        Expression<Func<string?, string, bool>>? predicate = filterOperator switch
        {
            ListPageFilterOperator.IsEmpty => (text, _) => text == null || text == "",
            ListPageFilterOperator.IsNotEmpty => (text, _) => text != null && text != "",
            _ when value is null => null,
            ListPageFilterOperator.Contains => (text, filterValue) => text != null && text.Contains(filterValue),
            ListPageFilterOperator.DoesNotContain => (text, filterValue) => text == null || !text.Contains(filterValue),
            ListPageFilterOperator.Equals => (text, filterValue) => text == filterValue,
            ListPageFilterOperator.DoesNotEqual => (text, filterValue) => text == null || text != filterValue,
            ListPageFilterOperator.StartsWith => (text, filterValue) => text != null && text.StartsWith(filterValue),
            ListPageFilterOperator.EndsWith => (text, filterValue) => text != null && text.EndsWith(filterValue),
            _ => null
        };

        // When there is no value, string.Empty goes only to IsEmpty and IsNotEmpty, which ignore
        // it.
        return predicate is null ? query : query.Where(Compose(selector, predicate, value ?? string.Empty));
    }

    public static IQueryable<T> ApplyNumberFilter<T>(
        IQueryable<T> query,
        ListPageFilterOperator filterOperator,
        string? value,
        Expression<Func<T, int?>> selector)
    {
        // Parsing uses the invariant culture and allows a leading sign and surrounding white
        // space. A value such as "12a" or "1.5" leaves number null, so every operator that
        // compares against the value is skipped.
        int? number = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) ? parsed : null;
        // The comparison operators never match a null field, while DoesNotEqual counts a null
        // field as a match. Without a parsed number, only IsEmpty and IsNotEmpty run, and they
        // ignore the zero they receive.
        Expression<Func<int?, int, bool>>? predicate = filterOperator switch
        {
            ListPageFilterOperator.IsEmpty => (field, _) => field == null,
            ListPageFilterOperator.IsNotEmpty => (field, _) => field != null,
            _ when number is null => null,
            ListPageFilterOperator.Equals => (field, filterValue) => field == filterValue,
            ListPageFilterOperator.DoesNotEqual => (field, filterValue) => field == null || field != filterValue,
            ListPageFilterOperator.GreaterThan => (field, filterValue) => field > filterValue,
            ListPageFilterOperator.GreaterThanOrEqual => (field, filterValue) => field >= filterValue,
            ListPageFilterOperator.LessThan => (field, filterValue) => field < filterValue,
            ListPageFilterOperator.LessThanOrEqual => (field, filterValue) => field <= filterValue,
            _ => null
        };

        return predicate is null ? query : query.Where(Compose(selector, predicate, number ?? 0));
    }

    // Dates are compared by whole days: the value names a day, the field may hold a time of day.
    public static IQueryable<T> ApplyDateFilter<T>(
        IQueryable<T> query,
        ListPageDateFilterOperator filterOperator,
        string? value,
        Expression<Func<T, DateTime?>> selector)
    {
        // Only the date part is kept, which gives the window [start, start + 1 day). A field at
        // 14:30 on the chosen day falls inside it. After begins at the next midnight and
        // OnOrBefore ends there. Without a day, only IsEmpty and IsNotEmpty run, and they ignore
        // start.
        DateTime? day = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) ? parsed.Date : null;
        var start = day ?? default;
        var end = start.AddDays(1);
        Expression<Func<DateTime?, bool>>? predicate = filterOperator switch
        {
            ListPageDateFilterOperator.IsEmpty => field => field == null,
            ListPageDateFilterOperator.IsNotEmpty => field => field != null,
            _ when day is null => null,
            ListPageDateFilterOperator.Equals or ListPageDateFilterOperator.Is => field => field >= start && field < end,
            ListPageDateFilterOperator.Not => field => field == null || field < start || field >= end,
            ListPageDateFilterOperator.After => field => field >= end,
            ListPageDateFilterOperator.OnOrAfter => field => field >= start,
            ListPageDateFilterOperator.Before => field => field < start,
            ListPageDateFilterOperator.OnOrBefore => field => field < end,
            _ => null
        };

        // Compose is not needed here because the predicate already captures start and end; only
        // its field parameter is replaced by the selector body.
        return predicate is null
            ? query
            : query.Where(Expression.Lambda<Func<T, bool>>(
                ReplacingExpressionVisitor.Replace(predicate.Parameters[0], selector.Body, predicate.Body),
                selector.Parameters));
    }

    // Sorts by the key, then by the tie-breaker ascending, so that pages are stable.
    public static IOrderedQueryable<T> ApplySort<T, TKey, TTieBreaker>(
        IQueryable<T> query,
        Expression<Func<T, TKey>> keySelector,
        bool sortDescending,
        Expression<Func<T, TTieBreaker>> tieBreaker)
    {
        // Pages are only stable if the tie-breaker is unique, such as an Id. The tie-breaker stays
        // ascending even when the key sorts descending.
        return sortDescending
            ? query.OrderByDescending(keySelector).ThenBy(tieBreaker)
            : query.OrderBy(keySelector).ThenBy(tieBreaker);
    }

    // The predicate over the selected field, with the filter value as a query parameter.
    private static Expression<Func<T, bool>> Compose<T, TField, TValue>(
        Expression<Func<T, TField>> selector,
        Expression<Func<TField, TValue, bool>> predicate,
        TValue value)
    {
        // Wrapping the value in a lambda makes the body read a captured variable instead of
        // holding a constant, and EF Core turns such a captured value into a parameter.
        Expression<Func<TValue>> filterValue = () => value;
        // The predicate's first parameter becomes the selector body and its second becomes the
        // captured value, and the result is rebuilt over the selector's parameter. With r =>
        // r.Name and Contains, the result reads r => r.Name != null && r.Name.Contains(value).
        var body = ReplacingExpressionVisitor.Replace(predicate.Parameters[0], selector.Body, predicate.Body);
        body = ReplacingExpressionVisitor.Replace(predicate.Parameters[1], filterValue.Body, body);
        return Expression.Lambda<Func<T, bool>>(body, selector.Parameters);
    }
}
