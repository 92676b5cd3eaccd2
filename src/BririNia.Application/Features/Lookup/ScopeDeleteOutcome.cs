/*
 * The three outcomes that IScopeRepository.DeleteAsync reports for a scope id.
 */
namespace BririNia.Application.Features.Lookup;

public enum ScopeDeleteOutcome
{
    Deleted,
    NotFound,
    Conflict
}
