/*
 * An Approval subtype for a certified person, adding the person, employer, standard, level,
 * discipline and invoice-info flags. ReplaceScopes changes nothing itself; it returns which scope
 * links to drop and which to create so the set matches a requested list.
 */
namespace BririNia.Domain.Model;

public class PersonApproval : Approval
{
    public int CertifiedPersonId { get; set; }
    public CertifiedPerson CertifiedPerson { get; set; }

    public int? EmployerId { get; set; }
    public Company? Employer { get; set; }

    public int? StandardId { get; set; }
    public ApprovalStandard? Standard { get; set; }

    public int? LevelId { get; set; }
    public ApprovalLevel? Level { get; set; }

    public int? ApprovalDisciplineId { get; set; }
    public ApprovalDiscipline? ApprovalDiscipline { get; set; }

    public bool MissingInvoiceInfo { get; set; }
    public DateTime? MissingInvoiceInfoDate { get; set; }

    public static (List<PersonApprovalScope> Removed, List<PersonApprovalScope> Added) ReplaceScopes(
        int personApprovalId,
        IEnumerable<PersonApprovalScope> existingScopes,
        IEnumerable<int>? scopeIds)
    {
        // Ids of zero or below are dropped and duplicates merged; a null list counts as empty, so
        // every existing scope is then Removed. Example: [3, 3, 0, 5] becomes [3, 5].
        var requestedScopeIds = scopeIds?.Where(scopeId => scopeId > 0).Distinct().ToList() ?? [];
        var existing = existingScopes.ToList();

        var removed = existing
            .Where(scope => !requestedScopeIds.Contains(scope.ScopeId))
            .ToList();

        // With existing scopes 3 and 7, Removed holds 7, Added holds a new link for 5, and 3 is
        // untouched; new links carry only the two ids.
        var added = requestedScopeIds
            .Where(scopeId => existing.All(scope => scope.ScopeId != scopeId))
            .Select(scopeId => new PersonApprovalScope
            {
                PersonApprovalId = personApprovalId,
                ScopeId = scopeId
            })
            .ToList();

        return (removed, added);
    }
}
