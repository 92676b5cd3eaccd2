/*
 * A link row between a person approval and a scope; the nested scope is optional.
 */
using BririNia.Application.Features.Lookup;

namespace BririNia.Application.Features.PersonApprovals;

public class PersonApprovalScopeDto
{
    public int PersonApprovalId { get; set; }
    public int ScopeId { get; set; }
    public ScopeDto? Scope { get; set; }
}
