/*
 * Builds LIKE patterns for substring search: Contains wraps the escaped text in % wildcards on
 * both sides.
 */
namespace BririNia.Persistence.DataAccess.Common;

// LIKE patterns with '\' as the escape character: the search text matches literally.
internal static class LikePatterns
{
    internal const string EscapeCharacter = "\\";

    internal static string Contains(string search) => $"%{Escape(search)}%";

    /// <summary>
    /// The escape character is doubled first, so the backslashes added afterwards are not escaped
    /// again. [ is escaped as well because some databases treat it as the start of a character
    /// class. For example, 50%_off becomes 50\%\_off.
    /// </summary>
    internal static string Escape(string value) =>
        value
            .Replace(EscapeCharacter, EscapeCharacter + EscapeCharacter, StringComparison.Ordinal)
            .Replace("%", EscapeCharacter + "%", StringComparison.Ordinal)
            .Replace("_", EscapeCharacter + "_", StringComparison.Ordinal)
            .Replace("[", EscapeCharacter + "[", StringComparison.Ordinal);
}
