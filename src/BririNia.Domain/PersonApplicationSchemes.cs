namespace BririNia.Domain;

public static class PersonApplicationSchemes
{
    // The approval discipline that a person application's subtype applies for. No file holds a table of subtypes,
    // so the subtype names its discipline.
    public static string? DisciplineName(string? personApprovalSubtype) =>
        string.IsNullOrWhiteSpace(personApprovalSubtype) ? null : personApprovalSubtype.Trim();
}
