/*
 * Creates scopes and deletes them by id. Deletion reports deleted, not found or conflict.
 */
namespace BririNia.Application.Features.Lookup;

public interface IScopeRepository
{
    Task<ScopeDto> CreateAsync(ScopeCreateDto scope, CancellationToken cancellationToken);
    Task<ScopeDeleteOutcome> DeleteAsync(int scopeId, CancellationToken cancellationToken);
}
