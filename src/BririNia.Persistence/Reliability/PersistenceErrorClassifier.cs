/*
 * Decides whether a failed EF Core save was a unique-key violation on one of the constraints or
 * indexes the caller names, on SQL Server or SQLite. Each exception in the chain is checked for a
 * provider duplicate-key code. The constraint, index or column target is then pulled from the
 * message by regex and compared case-insensitively with the caller's markers. SQLite exceptions
 * are recognised by type name and read by reflection, so no SQLite type is referenced.
 */
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Reliability;

internal static class PersistenceErrorClassifier
{
    /// <summary>
    /// Captures the quoted name after "constraint" or "index" in either quote style, e.g. "unique
    /// index 'IX_User_Email'" gives IX_User_Email.
    /// </summary>
    private static readonly Regex SqlServerConstraintOrIndexPattern = new(
        @"\b(?:constraint|index)\s+['""](?<identifier>[^'""]+)['""]",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Captures everything after the colon up to the line end, e.g. "UNIQUE constraint failed:
    /// Users.Email" gives "Users.Email", so a SQLite marker must match that whole table.column
    /// text.
    /// </summary>
    private static readonly Regex SqliteUniqueTargetPattern = new(
        @"UNIQUE constraint failed:\s*(?<identifier>[^'\r\n]+)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    internal static bool IsExpectedUniqueConstraintViolation(
        DbUpdateException exception,
        params string[] constraintMarkers)
    {
        // The provider exception usually sits below DbUpdateException as an InnerException, so
        // every level is tested until one matches.
        for (Exception? current = exception; current is not null; current = current.InnerException)
        {
            // 2601 and 2627 are SQL Server's duplicate-key errors for a unique index and for a
            // primary key or unique constraint.
            if (current is SqlException sqlException
                && sqlException.Number is 2601 or 2627
                && ContainsExpectedSqlServerIdentifier(current.Message, constraintMarkers))
            {
                return true;
            }

            // SQLite extended codes 2067 and 1555 are unique and primary-key constraint failures
            // under the base constraint code 19.
            if (IsSqliteConstraint(current, 2067, 1555)
                && ContainsExpectedSqliteUniqueTarget(current.Message, constraintMarkers))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsSqliteConstraint(Exception exception, params int[] expectedExtendedCodes)
    {
        if (exception is not DbException
            || !string.Equals(exception.GetType().FullName, "Microsoft.Data.Sqlite.SqliteException", StringComparison.Ordinal)
            || ReadIntProperty(exception, "SqliteErrorCode") != 19)
        {
            return false;
        }

        var extendedCode = ReadIntProperty(exception, "SqliteExtendedErrorCode");
        return extendedCode is not null && expectedExtendedCodes.Contains(extendedCode.Value);
    }

    private static int? ReadIntProperty(Exception exception, string propertyName)
    {
        return exception.GetType()
            .GetProperty(propertyName)?
            .GetValue(exception) is int value
                ? value
                : null;
    }

    private static bool ContainsExpectedSqlServerIdentifier(
        string message,
        IEnumerable<string> expectedIdentifiers)
    {
        var identifiers = SqlServerConstraintOrIndexPattern
            .Matches(message)
            .Select(match => match.Groups["identifier"].Value);

        var expectedIdentifierSet = expectedIdentifiers.ToHashSet(StringComparer.OrdinalIgnoreCase);

        return identifiers.Any(expectedIdentifierSet.Contains);
    }

    private static bool ContainsExpectedSqliteUniqueTarget(
        string message,
        IEnumerable<string> expectedTargets)
    {
        var match = SqliteUniqueTargetPattern.Match(message);
        if (!match.Success)
        {
            return false;
        }

        var identifier = match.Groups["identifier"].Value.Trim();
        return expectedTargets.Contains(identifier, StringComparer.OrdinalIgnoreCase);
    }
}
