/*
 * Stores and reads product standards through the CertContext's ProductStandards set. It offers
 * name-uniqueness checks, a lookup by id, a check for use by approval links, and create, rename
 * and delete operations. Each write is saved immediately with SaveChangesAsync. After the save it
 * logs an Information event and, for create and update, projects the saved entity to a DTO. Update
 * and delete take an entity rather than an id, so callers load it first, for example with
 * GetAsync.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed partial class ProductStandardRepository : IProductStandardRepository
{
    private readonly CertContext _dbContext;
    private readonly ILogger<ProductStandardRepository> _logger;

    public ProductStandardRepository(
        CertContext dbContext,
        ILogger<ProductStandardRepository> logger)
    {
        _dbContext = dbContext;
        _logger = logger;
    }

    /// <summary>
    /// The name comparison runs in the database, so whether it is case-sensitive depends on the
    /// column's collation.
    /// </summary>
    public Task<bool> NameExistsAsync(string name, CancellationToken cancellationToken)
    {
        return _dbContext.ProductStandards.AnyAsync(
            productStandard => productStandard.Name == name,
            cancellationToken);
    }

    /// <summary>
    /// This is meant for renames and leaves out the row being renamed. For example, saving standard
    /// 5 under its current name is not reported as a clash, while a name held by standard 8 is.
    /// </summary>
    public Task<bool> NameExistsForOtherIdAsync(
        string name,
        int id,
        CancellationToken cancellationToken)
    {
        return _dbContext.ProductStandards.AnyAsync(
            productStandard =>
                productStandard.Name == name && productStandard.Id != id,
            cancellationToken);
    }

    /// <summary>
    /// FindAsync returns an entity this context already tracks without querying. Otherwise it loads
    /// the row and starts tracking it, and it yields null when no row has that id.
    /// </summary>
    public async Task<ProductStandard?> GetAsync(
        int id,
        CancellationToken cancellationToken)
    {
        return await _dbContext.ProductStandards
            .FindAsync([id], cancellationToken);
    }

    /// <summary>
    /// A standard counts as in use while any ProductApprovalProductStandards link row references
    /// its id.
    /// </summary>
    public Task<bool> IsInUseAsync(int id, CancellationToken cancellationToken)
    {
        return _dbContext.ProductApprovalProductStandards.AnyAsync(
            link => link.ProductStandardId == id,
            cancellationToken);
    }

    public async Task<ProductStandardDto> CreateAsync(
        string name,
        CancellationToken cancellationToken)
    {
        var productStandard = new ProductStandard { Name = name };
        _dbContext.ProductStandards.Add(productStandard);

        // The Id is read only after the save, because the database fills in the key when the
        // insert runs.
        await _dbContext.SaveChangesAsync(cancellationToken);
        LogCreatedProductStandard(_logger, productStandard.Id);

        return ProductStandardProjection.ToDto(productStandard);
    }

    public async Task<ProductStandardDto> UpdateAsync(
        ProductStandard productStandard,
        string name,
        CancellationToken cancellationToken)
    {
        // Only a property on the passed entity changes here, and the save detects it through
        // change tracking. An instance this context does not track would therefore not be written.
        productStandard.Name = name;

        await _dbContext.SaveChangesAsync(cancellationToken);
        LogUpdatedProductStandard(_logger, productStandard.Id);

        return ProductStandardProjection.ToDto(productStandard);
    }

    public async Task DeleteAsync(
        ProductStandard productStandard,
        CancellationToken cancellationToken)
    {
        _dbContext.ProductStandards.Remove(productStandard);

        // Logging follows the save, so a failed delete throws before anything is logged.
        await _dbContext.SaveChangesAsync(cancellationToken);
        LogDeletedProductStandard(_logger, productStandard.Id);
    }

    /// <summary>
    /// These are source-generated log methods; event ids 2050, 2051 and 2052 tell create, update
    /// and delete apart.
    /// </summary>
    [LoggerMessage(
        EventId = 2050,
        Level = LogLevel.Information,
        Message = "Created product standard {ProductStandardId}")]
    private static partial void LogCreatedProductStandard(
        ILogger logger,
        int productStandardId);

    [LoggerMessage(
        EventId = 2051,
        Level = LogLevel.Information,
        Message = "Updated product standard {ProductStandardId}")]
    private static partial void LogUpdatedProductStandard(
        ILogger logger,
        int productStandardId);

    [LoggerMessage(
        EventId = 2052,
        Level = LogLevel.Information,
        Message = "Deleted product standard {ProductStandardId}")]
    private static partial void LogDeletedProductStandard(
        ILogger logger,
        int productStandardId);
}
