namespace BririNia.Persistence.Features.RevisionChecklists;

internal static class RevisionChecklistMentionText
{
    // The text as written; none for no text.
    public static string ToReadable(string? text)
    {
        return text ?? string.Empty;
    }
}
