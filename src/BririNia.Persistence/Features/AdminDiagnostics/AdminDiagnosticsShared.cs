/*
 * Supplies admin diagnostics queries with a shared database context and static helpers that clamp
 * paging input, collapse spaces in search text, and reduce a list of matched ids to exactly one.
 */
using System;
using System.Collections.Generic;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.AdminDiagnostics;

public abstract class AdminDiagnosticsQueryBase
{
    protected const int MaxPageSize = 500;

    protected AdminDiagnosticsQueryBase(CertContext dbContext)
    {
        DbContext = dbContext;
    }

    protected CertContext DbContext { get; }

    protected static (int Page, int PageSize) NormalizePaging(int page, int pageSize, int defaultPageSize)
    {
        var normalizedPage = page <= 0 ? 1 : page;
        // Non-positive sizes take the caller's default, which is not capped; larger requests cap
        // at 500, so 900 becomes 500.
        var normalizedPageSize = pageSize <= 0 ? defaultPageSize : Math.Min(pageSize, MaxPageSize);
        return (normalizedPage, normalizedPageSize);
    }

    protected static string NormalizeCollapsedWhitespace(string value)
    {
        // Splits only on spaces, so tabs survive; null becomes empty and "  a   b " becomes "a b".
        return string.Join(
            " ",
            (value ?? string.Empty)
                .Trim()
                .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
    }

    protected static int ResolveSingleLookup(List<int> ids, string criteria)
    {
        // No match throws KeyNotFoundException, while several matches throw ArgumentException.
        if (ids.Count == 0)
        {
            throw new KeyNotFoundException($"Fant ingen treff for {criteria}.");
        }

        if (ids.Count > 1)
        {
            throw new ArgumentException($"Flere treff for {criteria}. Oppgi mer spesifikt oppslag.");
        }

        return ids[0];
    }
}
