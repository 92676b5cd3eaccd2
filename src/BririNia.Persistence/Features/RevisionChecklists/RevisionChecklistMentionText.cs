namespace BririNia.Persistence.Features.RevisionChecklists;

/// <summary>
/// Gives the plain text of a message comment for notification snippets.
/// </summary>
internal static class RevisionChecklistMentionText
{
    // The text as written (empty for none).
    public static string ToReadable(string? text)
    {
        return text ?? string.Empty;
    }
}
