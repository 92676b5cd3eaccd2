/*
 * Serves read-only lookup lists to the application layer, caching each unfiltered list in the
 * shared IMemoryCache for 60 minutes. Each cached method follows one path: try the cache under a
 * fixed "LookupQuery_" key, otherwise load all rows without change tracking, map them through
 * LookupMapper, store the list and return it. These keys are shared state, because ScopeRepository
 * removes the scopes key after its writes, so the names must stay in step. Only the per-discipline
 * scope query bypasses the cache.
 */
using BririNia.Application.Features.Lookup;
using BririNia.Application.Features.Addresses;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.ProductGroups;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace BririNia.Persistence.Features.Lookup;

/// <summary>
/// Query class for lookup/dropdown operations using IMemoryCache.
/// Provides read-only lookup data with automatic caching for better performance.
/// </summary>
public sealed class LookupQuery : ILookupQuery
{
    /// <summary>
    /// Passed to Set as a TimeSpan, which gives an absolute expiry 60 minutes after the entry is
    /// stored; reads do not extend it.
    /// </summary>
    private const int CacheExpirationMinutes = 60;
    /// <summary>
    /// Used only for no-tracking reads; nothing in this class saves changes.
    /// </summary>
    private readonly CertContext _dbContext;
    /// <summary>
    /// Entries in this cache are visible to every LookupQuery and ScopeRepository that shares the
    /// same IMemoryCache instance.
    /// </summary>
    private readonly IMemoryCache _cache;

    public LookupQuery(CertContext dbContext, IMemoryCache cache)
    {
        _dbContext = dbContext;
        _cache = cache;
    }

    public async Task<List<ScopeDto>> GetScopesAsync(CancellationToken cancellationToken)
    {
        // A hit returns the stored list instance itself, so every caller shares it until expiry.
        // The ! relies on this class only ever storing non-null lists under these keys.
        if (_cache.TryGetValue("LookupQuery_Scopes", out List<ScopeDto>? cached))
        {
            return cached!;
        }
        // On a miss, all Scopes rows are read and mapped. Two concurrent misses each query the
        // database, and the later Set replaces the earlier entry.
        var result = LookupMapper.ToScopeDtos(await _dbContext.Scopes.AsNoTracking().ToListAsync(cancellationToken));
        // This key must match ScopesCacheKey in ScopeRepository, or creates and deletes would not
        // evict this entry.
        _cache.Set("LookupQuery_Scopes", result, TimeSpan.FromMinutes(CacheExpirationMinutes));
        return result;
    }

    /// <summary>
    /// Where is applied before ToListAsync, so the discipline filter runs in the database query
    /// rather than in memory, and the result always reflects current rows.
    /// </summary>
    public async Task<List<ScopeDto>> GetScopesForApprovalDisciplineAsync(int approvalDisciplineId, CancellationToken cancellationToken)
    {
        // No cache - filtered queries should go to database
        return LookupMapper.ToScopeDtos(await _dbContext.Scopes.AsNoTracking()
            .Where(scope => scope.ApprovalDisciplineId == approvalDisciplineId)
            .ToListAsync(cancellationToken));
    }

    public async Task<List<ApprovalTypeDto>> GetApprovalTypesAsync(CancellationToken cancellationToken)
    {
        if (_cache.TryGetValue("LookupQuery_ApprovalTypes", out List<ApprovalTypeDto>? cached))
        {
            return cached!;
        }
        var result = LookupMapper.ToApprovalTypeDtos(await _dbContext.ApprovalTypes.AsNoTracking().ToListAsync(cancellationToken));
        _cache.Set("LookupQuery_ApprovalTypes", result, TimeSpan.FromMinutes(CacheExpirationMinutes));
        return result;
    }

    public async Task<List<ApprovalStatusDto>> GetApprovalStatusesAsync(CancellationToken cancellationToken)
    {
        if (_cache.TryGetValue("LookupQuery_ApprovalStatuses", out List<ApprovalStatusDto>? cached))
        {
            return cached!;
        }
        var result = LookupMapper.ToApprovalStatusDtos(await _dbContext.ApprovalStatus.AsNoTracking().ToListAsync(cancellationToken));
        _cache.Set("LookupQuery_ApprovalStatuses", result, TimeSpan.FromMinutes(CacheExpirationMinutes));
        return result;
    }

    public async Task<List<CountryDto>> GetCountriesAsync(CancellationToken cancellationToken)
    {
        if (_cache.TryGetValue("LookupQuery_Countries", out List<CountryDto>? cached))
        {
            return cached!;
        }
        var result = LookupMapper.ToCountryDtos(await _dbContext.Countries.AsNoTracking().ToListAsync(cancellationToken));
        _cache.Set("LookupQuery_Countries", result, TimeSpan.FromMinutes(CacheExpirationMinutes));
        return result;
    }

    public async Task<List<CprGroupDto>> GetCprGroupsAsync(CancellationToken cancellationToken)
    {
        if (_cache.TryGetValue("LookupQuery_CprGroups", out List<CprGroupDto>? cached))
        {
            return cached!;
        }
        var result = LookupMapper.ToCprGroupDtos(await _dbContext.CprGroups.AsNoTracking().ToListAsync(cancellationToken));
        _cache.Set("LookupQuery_CprGroups", result, TimeSpan.FromMinutes(CacheExpirationMinutes));
        return result;
    }

    public async Task<List<BririNia.Application.Features.FollowUps.FollowUpFrequencyDto>> GetFollowUpFrequenciesAsync(CancellationToken cancellationToken)
    {
        if (_cache.TryGetValue("LookupQuery_FollowUpFrequencies", out List<BririNia.Application.Features.FollowUps.FollowUpFrequencyDto>? cached))
        {
            return cached!;
        }
        var result = LookupMapper.ToFollowUpFrequencyDtos(await _dbContext.FollowUpFrequencies.AsNoTracking().ToListAsync(cancellationToken));
        _cache.Set("LookupQuery_FollowUpFrequencies", result, TimeSpan.FromMinutes(CacheExpirationMinutes));
        return result;
    }

    public async Task<List<BririNia.Application.Features.FollowUps.FollowUpResultDto>> GetFollowUpResultsAsync(CancellationToken cancellationToken)
    {
        if (_cache.TryGetValue("LookupQuery_FollowUpResults", out List<BririNia.Application.Features.FollowUps.FollowUpResultDto>? cached))
        {
            return cached!;
        }
        var result = LookupMapper.ToFollowUpResultDtos(await _dbContext.FollowUpResults.AsNoTracking().ToListAsync(cancellationToken));
        _cache.Set("LookupQuery_FollowUpResults", result, TimeSpan.FromMinutes(CacheExpirationMinutes));
        return result;
    }

    /// <summary>
    /// Combines two tables: all types, plus all results grouped by TypeId into the dictionary that
    /// ToFollowUpTypeDtos looks up for each type.
    /// </summary>
    public async Task<List<BririNia.Application.Features.FollowUps.FollowUpTypeDto>> GetFollowUpTypesAsync(CancellationToken cancellationToken)
    {
        if (_cache.TryGetValue("LookupQuery_FollowUpTypes", out List<BririNia.Application.Features.FollowUps.FollowUpTypeDto>? cached))
        {
            return cached!;
        }
        // Arguments are evaluated left to right and each ToListAsync is awaited before the next
        // starts, so the single DbContext never runs two queries at once. Grouping happens in
        // memory after loading.
        var result = LookupMapper.ToFollowUpTypeDtos(
            await _dbContext.FollowUpTypes.AsNoTracking().ToListAsync(cancellationToken),
            (await _dbContext.FollowUpResults.AsNoTracking().ToListAsync(cancellationToken))
                .GroupBy(followUpResult => followUpResult.TypeId)
                .ToDictionary(group => group.Key, group => group.ToList())
        );
        // Embedded results are cached under this key separately from LookupQuery_FollowUpResults.
        // The two entries expire independently, so for up to 60 minutes they can reflect different
        // loads.
        _cache.Set("LookupQuery_FollowUpTypes", result, TimeSpan.FromMinutes(CacheExpirationMinutes));
        return result;
    }

    public async Task<List<GroupDto>> GetGroupsAsync(CancellationToken cancellationToken)
    {
        if (_cache.TryGetValue("LookupQuery_Groups", out List<GroupDto>? cached))
        {
            return cached!;
        }
        var result = LookupMapper.ToGroupDtos(await _dbContext.Groups.AsNoTracking().ToListAsync(cancellationToken));
        _cache.Set("LookupQuery_Groups", result, TimeSpan.FromMinutes(CacheExpirationMinutes));
        return result;
    }
}
