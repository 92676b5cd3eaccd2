/*
 * Loads one product approval with its related records for a detail view, or null when no approval
 * has the given id. A single no-tracking query fetches the approval with its references, and five
 * further no-tracking queries follow on the same context, one after another. Those queries fetch
 * the approval's products, the product-company links, and the product group, standard and CPR
 * group links. The product-company query filters by the product ids from the products query, so it
 * must run after that one. All six results go unchanged to
 * ProductApprovalMapper.ToProductApprovalDto.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

// One product approval with what ProductApprovalMapper.ToProductApprovalDto maps: its references, products and their
// manufacturers, product groups, standards and CPR groups.
public sealed class ProductApprovalDetailsQuery(CertContext dbContext) : IProductApprovalDetailsQuery
{
    /// <summary>
    /// Returns null for an unknown id. SingleOrDefaultAsync throws if more than one approval row
    /// has the id.
    /// </summary>
    public async Task<ProductApprovalDto?> GetProductApprovalAsync(int id, CancellationToken cancellationToken)
    {
        // The two-level Include paths (project managers, the revision officer's group, the fee
        // class's approval type) load the nested record as well. The ! only quiets the nullable
        // warning inside the expression.
        var approval = await dbContext.ProductApprovals
            .AsNoTracking()
            .Include(a => a.ApprovalType)
            .Include(a => a.ApprovalStatus)
            .Include(a => a.Issuer)
            .Include(a => a.Holder)
            .Include(a => a.HolderContact)
            .Include(a => a.InitialProject!.ProjectManager)
            .Include(a => a.ControlProject!.ProjectManager)
            .Include(a => a.ApprovalOfficer)
            .Include(a => a.HeadOfResearch)
            .Include(a => a.RevisionOfficer!.Group)
            .Include(a => a.ApprovalFeeClass!.ApprovalType)
            .Include(a => a.ControlFrequency)
            .Include(a => a.InspectionFrequency)
            .SingleOrDefaultAsync(a => a.Id == id, cancellationToken);

        // Stopping here skips the five link queries for an id that does not exist.
        if (approval is null)
        {
            return null;
        }

        // Ordering by Id gives the mapper the products in a stable order on every call.
        var products = await dbContext.Products
            .AsNoTracking()
            .Where(product => product.ProductApprovalId == id)
            .OrderBy(product => product.Id)
            .ToListAsync(cancellationToken);
        // The ids are materialised into a list so the next query can translate Contains into a set
        // filter. A product-less approval gives an empty list and so no company links.
        var productIds = products.Select(product => product.Id).ToList();
        var productCompanies = await dbContext.ProductCompanies
            .AsNoTracking()
            .Include(link => link.Company)
            .Where(link => productIds.Contains(link.ProductId))
            .OrderBy(link => link.Id)
            .ToListAsync(cancellationToken);
        // The group, standard and CPR group queries have no OrderBy, so their row order is left to
        // the database.
        var productGroups = await dbContext.ProductApprovalProductGroups
            .AsNoTracking()
            .Include(link => link.ProductGroup)
            .Where(link => link.ProductApprovalId == id)
            .ToListAsync(cancellationToken);
        var productStandards = await dbContext.ProductApprovalProductStandards
            .AsNoTracking()
            .Include(link => link.ProductStandard)
            .Where(link => link.ProductApprovalId == id)
            .ToListAsync(cancellationToken);
        var cprGroups = await dbContext.ProductApprovalCprGroups
            .AsNoTracking()
            .Include(link => link.CprGroup)
            .Where(link => link.ProductApprovalId == id)
            .ToListAsync(cancellationToken);

        return ProductApprovalMapper.ToProductApprovalDto(approval, products, productCompanies, productGroups, productStandards, cprGroups);
    }
}
