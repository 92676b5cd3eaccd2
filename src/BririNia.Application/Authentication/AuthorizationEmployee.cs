namespace BririNia.Application.Authentication;

// A local employee record that a sign-in may map to, with the names of its active roles.
public sealed record AuthorizationEmployee(
    int Id,
    string FirstName,
    string LastName,
    string UserName,
    string Email,
    bool FormerEmployee,
    int? HeadOfResearchId,
    IReadOnlyList<string> RoleNames);
