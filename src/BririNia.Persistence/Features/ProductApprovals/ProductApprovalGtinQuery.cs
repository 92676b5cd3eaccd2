/*
 * Reads the GTINs linked to one product approval and projects each link row, with its Gtin's id
 * and number, into DTOs in a single database query. Because the result is DTOs rather than
 * entities, nothing is returned for editing through the context.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ProductApprovalGtinQuery : IProductApprovalGtinQuery
{
    private readonly CertContext _dbContext;

    public ProductApprovalGtinQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public Task<List<ProductApprovalGtinDto>> GetGtinsAsync(int productApprovalId, CancellationToken cancellationToken)
    {
        // The filter runs in the database. An approval with no links, or an id that matches no
        // approval, yields an empty list rather than an error.
        return _dbContext.ProductApprovalGtins
            .Where(link => link.ProductApprovalId == productApprovalId)
            .Include(link => link.Gtin)
            .Select(link => new ProductApprovalGtinDto
            {
                ProductApprovalId = link.ProductApprovalId,
                GtinId = link.GtinId,
                Gtin = new GtinDto
                {
                    Id = link.Gtin.Id,
                    Number = link.Gtin.Number
                }
            })
            .ToListAsync(cancellationToken);
    }
}
