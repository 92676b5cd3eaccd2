/*
 * Reads the Nrf entries linked to one product approval and returns one DTO per link, with the
 * link's ids and the Nrf's id and number. It is a single read query and writes nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ProductApprovalNrfQuery : IProductApprovalNrfQuery
{
    private readonly CertContext _dbContext;

    public ProductApprovalNrfQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// An approval without links gives an empty list. No OrderBy is applied, so the row order is
    /// whatever the database returns.
    /// </summary>
    public Task<List<ProductApprovalNrfDto>> GetNrfsAsync(int productApprovalId, CancellationToken cancellationToken)
    {
        return _dbContext.ProductApprovalNrfs
            .Where(link => link.ProductApprovalId == productApprovalId)
            .Include(link => link.Nrf)
            .Select(link => new ProductApprovalNrfDto
            {
                ProductApprovalId = link.ProductApprovalId,
                NrfId = link.NrfId,
                Nrf = new NrfDto
                {
                    Id = link.Nrf.Id,
                    Number = link.Nrf.Number
                }
            })
            .ToListAsync(cancellationToken);
    }
}
