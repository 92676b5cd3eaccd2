/*
 * Reads the links between one product approval and its Nobb entries and returns them as DTOs, and
 * checks whether a Nobb is already linked to a different approval. Both methods run as single
 * database queries through the shared context, and neither saves anything.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ProductApprovalNobbQuery : IProductApprovalNobbQuery
{
    private readonly CertContext _dbContext;

    public ProductApprovalNobbQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// Each link row for the approval becomes one DTO that carries the link's ids and the linked
    /// Nobb's id and number. An approval with no links gives an empty list, not null.
    /// </summary>
    public Task<List<ProductApprovalNobbDto>> GetNobbsAsync(int productApprovalId, CancellationToken cancellationToken)
    {
        return _dbContext.ProductApprovalNobbs
            .Where(link => link.ProductApprovalId == productApprovalId)
            .Include(link => link.Nobb)
            .Select(link => new ProductApprovalNobbDto
            {
                ProductApprovalId = link.ProductApprovalId,
                NobbId = link.NobbId,
                Nobb = new NobbDto
                {
                    Id = link.Nobb.Id,
                    Number = link.Nobb.Number
                }
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns true when any link to this Nobb belongs to an approval other than productApprovalId,
    /// so the approval's own link never counts as a conflict. Example: Nobb 5 linked only to
    /// approval 12 gives false when checked for approval 12 and true when checked for approval 13.
    /// </summary>
    public Task<bool> IsNobbNumberUsedAsync(int productApprovalId, int nobbId, CancellationToken cancellationToken)
    {
        return _dbContext.ProductApprovalNobbs
            .AnyAsync(link => link.ProductApprovalId != productApprovalId && link.NobbId == nobbId, cancellationToken);
    }
}
