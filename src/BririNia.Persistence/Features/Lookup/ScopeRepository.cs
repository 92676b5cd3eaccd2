/*
 * Creates and deletes scopes and evicts the full scope list cached by LookupQuery after each
 * successful save, so the next read reloads it from the database. Delete refuses a scope that any
 * person approval scope still references.
 */
using BririNia.Domain.Model;
using BririNia.Application.Features.Lookup;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace BririNia.Persistence.Features.Lookup;

/// <summary>
/// Scope repository handles create/delete mutations using IMemoryCache.
/// </summary>
public sealed class ScopeRepository : IScopeRepository
{
    /// <summary>
    /// Must equal the key LookupQuery uses in GetScopesAsync; a mismatch would leave stale scopes
    /// served for up to 60 minutes.
    /// </summary>
    private const string ScopesCacheKey = "LookupQuery_Scopes";
    private readonly CertContext _dbContext;
    private readonly IMemoryCache _cache;

    public ScopeRepository(CertContext dbContext, IMemoryCache cache)
    {
        _dbContext = dbContext;
        _cache = cache;
    }

    public async Task<ScopeDto> CreateAsync(ScopeCreateDto scope, CancellationToken cancellationToken)
    {
        var scopeEntity = new Scopes
        {
            Name = scope.Name,
            ApprovalDisciplineId = scope.ApprovalDisciplineId
        };

        _dbContext.Scopes.Add(scopeEntity);
        await _dbContext.SaveChangesAsync(cancellationToken);
        // Eviction runs only after SaveChangesAsync completes; if the save throws, the cached list
        // is left untouched.
        _cache.Remove(ScopesCacheKey);

        return LookupMapper.ToScopeDto(scopeEntity);
    }

    public async Task<ScopeDeleteOutcome> DeleteAsync(int scopeId, CancellationToken cancellationToken)
    {
        // FindAsync checks entities already tracked by this context before it queries the
        // database.
        var scope = await _dbContext.Scopes.FindAsync(new object[] { scopeId }, cancellationToken);
        if (scope is null)
        {
            return ScopeDeleteOutcome.NotFound;
        }

        // Any referencing PersonApprovalScopes row blocks the delete and returns Conflict without
        // changing data or the cache.
        var isUsed = await _dbContext.PersonApprovalScopes.AnyAsync(
            personApprovalScope => personApprovalScope.ScopeId == scopeId,
            cancellationToken
        );
        if (isUsed)
        {
            return ScopeDeleteOutcome.Conflict;
        }

        _dbContext.Scopes.Remove(scope);
        await _dbContext.SaveChangesAsync(cancellationToken);
        _cache.Remove(ScopesCacheKey);

        return ScopeDeleteOutcome.Deleted;
    }
}
