namespace BririNia.Persistence.Features.RevisionChecklists;

internal static class RevisionChecklistMentionText
{
    // No file here shows a mention markup to unfold, so the text stays as written.
    public static string ToReadable(string? text)
    {
        return text ?? string.Empty;
    }
}
