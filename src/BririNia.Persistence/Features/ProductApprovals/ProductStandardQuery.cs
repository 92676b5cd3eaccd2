/*
 * Reads product standards through the EF Core context and maps each entity to a DTO with
 * ProductStandardProjection.ToDto, either as a full list or as one item looked up by key.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ProductStandardQuery : IProductStandardQuery
{
    private readonly CertContext _dbContext;

    public ProductStandardQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<ProductStandardDto>> GetProductStandardsAsync(CancellationToken cancellationToken)
    {
        // Loads every row before projecting, so ToDto runs in memory; an empty table gives an
        // empty list.
        var standards = await _dbContext.ProductStandards.ToListAsync(cancellationToken);
        return standards.Select(ProductStandardProjection.ToDto).ToList();
    }

    public async Task<ProductStandardDto?> GetProductStandardAsync(int id, CancellationToken cancellationToken)
    {
        // FindAsync checks entities this context already tracks before querying; an unknown id
        // yields null, not an exception.
        var standard = await _dbContext.ProductStandards.FindAsync([id], cancellationToken);
        return standard is null ? null : ProductStandardProjection.ToDto(standard);
    }
}
