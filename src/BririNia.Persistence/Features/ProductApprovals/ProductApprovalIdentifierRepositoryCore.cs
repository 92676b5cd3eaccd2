/*
 * Adds and removes string-numbered identifiers linked to a product approval. It is generic over
 * the identifier entity, the link entity and the result DTO, and the mapping object supplies
 * property access and construction for each. Adding first normalizes the numbers. Then, inside the
 * context's execution strategy, one transactional attempt reuses identifiers that already exist
 * for a number, creates the missing ones, links those not yet linked, and returns DTOs flagged as
 * new or reused. An attempt that fails on the number's unique constraint is repeated a bounded
 * number of times. Removal finds links by identifier id within the approval and deletes those link
 * entities.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Persistence.Model;
using BririNia.Persistence.Reliability;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

internal sealed partial class ProductApprovalIdentifierRepositoryCore<TEntity, TLink, TDto>
    where TEntity : class
    where TLink : class
{
    /// <summary>
    /// Queries read these names through EF.Property, so the link type must map a ProductApprovalId
    /// property and the identifier type a Number property.
    /// </summary>
    private const string ProductApprovalIdProperty = "ProductApprovalId";
    private const string NumberProperty = "Number";

    private readonly CertContext _dbContext;
    private readonly ProductApprovalIdentifierMapping<TEntity, TLink, TDto> _mapping;

    public ProductApprovalIdentifierRepositoryCore(
        CertContext dbContext,
        ProductApprovalIdentifierMapping<TEntity, TLink, TDto> mapping)
    {
        _dbContext = dbContext;
        _mapping = mapping;
    }

    public Task<bool> ProductApprovalExistsAsync(int productApprovalId, CancellationToken cancellationToken)
    {
        return _dbContext.ProductApprovals.AnyAsync(
            productApproval => productApproval.Id == productApprovalId,
            cancellationToken);
    }

    public async Task<List<TDto>> AddAsync(int productApprovalId, string[] numbers, CancellationToken cancellationToken)
    {
        // Example: [" A1 ", "A1", "", null] becomes ["A1"]; an empty result returns before any
        // database work.
        var normalizedNumbers = NormalizeNumbers(numbers);
        if (normalizedNumbers.Count == 0)
        {
            return [];
        }

        var executionStrategy = _dbContext.Database.CreateExecutionStrategy();
        return await executionStrategy.ExecuteAsync(async operationCancellationToken =>
        {
            // The loop ends only by commit or rethrow, and a retry index equal to the number count
            // rethrows: with two numbers, at most three attempts run.
            for (var retry = 0; ; retry++)
            {
                // A new list per attempt means only this attempt's entities are detached on
                // failure.
                List<object> stagedEntities = new();
                try
                {
                    await using var transaction = await _dbContext.Database.BeginTransactionAsync(operationCancellationToken);
                    var result = await AddOnceAsync(
                        productApprovalId,
                        normalizedNumbers,
                        stagedEntities,
                        operationCancellationToken);

                    await transaction.CommitAsync(operationCancellationToken);
                    return result;
                }
                catch (Exception exception)
                {
                    // Detach the entities staged by the failed attempt so the next attempt, or the execution
                    // strategy's re-run after a transient failure, re-reads them.
                    foreach (var stagedEntity in stagedEntities)
                    {
                        _dbContext.Entry(stagedEntity).State = EntityState.Detached;
                    }

                    // Anything other than a DbUpdateException matching one of the two configured
                    // unique targets is rethrown. On such a violation the next attempt re-queries
                    // identifiers, so a number stored in the meantime is found and reused rather
                    // than created again.
                    if (retry >= normalizedNumbers.Count
                        || exception is not DbUpdateException ex
                        || !PersistenceErrorClassifier.IsExpectedUniqueConstraintViolation(
                            ex,
                            [_mapping.NumberUniqueIndex, _mapping.SqliteUniqueTarget]))
                    {
                        throw;
                    }
                }
            }
        }, cancellationToken);
    }

    public async Task<bool> RemoveAsync(int productApprovalId, int identifierId, CancellationToken cancellationToken)
    {
        // SingleOrDefaultAsync throws if more than one link of this approval has the identifier
        // id.
        var link = await LinksOf(productApprovalId)
            .Where(candidate => EF.Property<int>(candidate, _mapping.IdentifierIdProperty) == identifierId)
            .SingleOrDefaultAsync(cancellationToken);
        if (link is null)
        {
            return false;
        }

        _dbContext.Remove(link);
        await _dbContext.SaveChangesAsync(cancellationToken);
        return true;
    }

    public async Task<BulkDeleteResult> RemoveMultipleAsync(int productApprovalId, int[] identifierIds, CancellationToken cancellationToken)
    {
        // Null is treated as empty, and duplicates are dropped so each missing id is reported
        // once.
        var requestedIds = (identifierIds ?? Array.Empty<int>()).Distinct().ToList();
        var links = await LinksOf(productApprovalId)
            .Where(candidate => requestedIds.Contains(EF.Property<int>(candidate, _mapping.IdentifierIdProperty)))
            .ToListAsync(cancellationToken);

        _dbContext.RemoveRange(links);
        await _dbContext.SaveChangesAsync(cancellationToken);

        var removedIds = links.Select(_mapping.GetLinkIdentifierId).ToList();
        // Example: requesting [1, 2, 2, 5] with links found for 1 and 2 yields a removed count of
        // 2 and missing ids [5].
        return new BulkDeleteResult(removedIds.Count, requestedIds.Except(removedIds).ToList());
    }

    private async Task<List<TDto>> AddOnceAsync(
        int productApprovalId,
        List<string> numbers,
        List<object> stagedEntities,
        CancellationToken cancellationToken)
    {
        // Numbers already linked to this approval are skipped, so repeating an add returns only
        // newly linked items.
        var linkedNumbers = (await LinksOf(productApprovalId)
                .Include(_mapping.IdentifierNavigationProperty)
                .ToListAsync(cancellationToken))
            .Select(link => _mapping.GetNumber(_mapping.GetLinkIdentifier(link)))
            .ToHashSet();
        // Existing identifiers come back tracked by the context, keyed by number, so they can be
        // linked without being re-inserted.
        var existingIdentifiers = (await _dbContext.Set<TEntity>()
                .Where(identifier => numbers.Contains(EF.Property<string>(identifier, NumberProperty)))
                .ToListAsync(cancellationToken))
            .ToDictionary(_mapping.GetNumber);

        var added = new List<(TEntity Identifier, bool IsNew)>();
        foreach (var number in numbers.Where(number => !linkedNumbers.Contains(number)))
        {
            // When the lookup fails, the identifier is null and isNew is true, which sends it to
            // the creation branch below.
            var isNew = !existingIdentifiers.TryGetValue(number, out var identifier);
            if (identifier is null)
            {
                identifier = _mapping.CreateIdentifier(number);
                stagedEntities.Add(identifier);
            }

            var link = _mapping.CreateLink(productApprovalId, identifier);
            _dbContext.Add(link);
            stagedEntities.Add(link);
            added.Add((identifier, isNew));
        }

        // All links of the attempt are saved together, so a unique violation fails the whole
        // attempt.
        await _dbContext.SaveChangesAsync(cancellationToken);
        return added.Select(item => _mapping.CreateDto(productApprovalId, item.Identifier, item.IsNew)).ToList();
    }

    private IQueryable<TLink> LinksOf(int productApprovalId)
    {
        return _dbContext.Set<TLink>()
            .Where(link => EF.Property<int>(link, ProductApprovalIdProperty) == productApprovalId);
    }

    private static List<string> NormalizeNumbers(string[] numbers)
    {
        // Trimming happens before Distinct, so " A1" and "A1" collapse; the comparison is still
        // case-sensitive.
        return (numbers ?? Array.Empty<string>())
            .Where(number => !string.IsNullOrWhiteSpace(number))
            .Select(number => number.Trim())
            .Distinct()
            .ToList();
    }
}
