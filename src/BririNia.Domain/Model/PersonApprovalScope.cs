/*
 * Links one person approval to one scope by their two ids.
 */
namespace BririNia.Domain.Model;

public class PersonApprovalScope
{
    public int PersonApprovalId { get; set; }
    public PersonApproval PersonApproval { get; set; }

    public int ScopeId { get; set; }
    public Scopes Scope { get; set; }
}
