namespace BririNia.Domain;

/// <summary>
/// A null or blank subtype gives null. Any other subtype is trimmed, so " X " and "X" name the same
/// discipline.
/// </summary>
public static class PersonApplicationSchemes
{
    // The approval discipline that a person application's subtype applies for: the subtype names its discipline.
    public static string? DisciplineName(string? personApprovalSubtype) =>
        string.IsNullOrWhiteSpace(personApprovalSubtype) ? null : personApprovalSubtype.Trim();
}
