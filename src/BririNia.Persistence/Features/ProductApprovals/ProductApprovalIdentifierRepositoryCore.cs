using BririNia.Persistence.Model;
using BririNia.Persistence.Reliability;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

internal sealed partial class ProductApprovalIdentifierRepositoryCore<TEntity, TLink, TDto>
    where TEntity : class
    where TLink : class
{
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
        var normalizedNumbers = NormalizeNumbers(numbers);
        if (normalizedNumbers.Count == 0)
        {
            return [];
        }

        var executionStrategy = _dbContext.Database.CreateExecutionStrategy();
        return await executionStrategy.ExecuteAsync(async operationCancellationToken =>
        {
            for (var retry = 0; ; retry++)
            {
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
                catch (DbUpdateException ex) when (retry < normalizedNumbers.Count
                    && PersistenceErrorClassifier.IsExpectedUniqueConstraintViolation(
                        ex,
                        [_mapping.NumberUniqueIndex, _mapping.SqliteUniqueTarget]))
                {
                    // Detach the entities staged by the failed attempt so the next attempt re-reads them.
                    foreach (var stagedEntity in stagedEntities)
                    {
                        _dbContext.Entry(stagedEntity).State = EntityState.Detached;
                    }
                }
            }
        }, cancellationToken);
    }

    private static List<string> NormalizeNumbers(string[] numbers)
    {
        return (numbers ?? Array.Empty<string>())
            .Where(number => !string.IsNullOrWhiteSpace(number))
            .Select(number => number.Trim())
            .Distinct()
            .ToList();
    }
}
