/*
 * Finds product approvals whose validity ends on a given calendar day and records notification
 * results on them: status changes and the renewal-sent date. Every read starts from one of three
 * private query bases. Each base keeps only approvals stored as the base ProductApproval type,
 * with Valid status, an approval officer and a holder with a non-empty name. Each read then adds a
 * one-day ValidToDate window. The two DTO reads load product group links in a second query before
 * mapping. Both writes work on the one injected CertContext.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ProductApprovalLifecycleRepository : IProductApprovalNotificationCandidateQuery,
                                                           IProductApprovalNotificationStateWriter,
                                                           IProductApprovalExpiryRepository
{
    private readonly CertContext _dbContext;

    public ProductApprovalLifecycleRepository(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<IReadOnlyList<int>> GetEligibleApprovalIdsAsync(DateTime expirationDate,
                                                                      CancellationToken cancellationToken = default)
    {
        // Truncating to the date and adding one day gives a half-open range from midnight to the
        // next midnight. A ValidToDate at any time of that day matches, and the next midnight does
        // not.
        DateTime expirationStart = expirationDate.Date;
        DateTime expirationEnd = expirationStart.AddDays(1);

        // Only ids are projected, so no navigation includes are needed. Under-revision approvals
        // are excluded by the base query.
        return await GetApprovals()
                    .Where(approval => approval.ValidToDate != null
                                       && approval.ValidToDate.Value >= expirationStart
                                       && approval.ValidToDate.Value < expirationEnd)
                    .Select(approval => approval.Id)
                    .Distinct()
                    .ToListAsync(cancellationToken);
    }

    public async Task<List<ProductApprovalDto>> GetExpired(DateTime expirationDate,
                                                             ApprovalTypeId approvalTypeId,
                                                             CancellationToken cancellationToken = default)
    {
        DateTime expirationStart = expirationDate.Date;
        DateTime expirationEnd = expirationStart.AddDays(1);

        // ApprovalTypeId.None acts as a wildcard. With None the first filter is true for every
        // row, so approvals of all types are returned.
        List<ProductApproval> approvals = await GetApprovalsWithHolder()
                                                .Where(i => i.ApprovalTypeId == approvalTypeId || approvalTypeId == ApprovalTypeId.None)
                                                .Where(a => a.ValidToDate != null
                                                            && a.ValidToDate.Value >= expirationStart
                                                            && a.ValidToDate.Value < expirationEnd)
                                                .ToListAsync(cancellationToken);

        return await ToDtosWithProductGroupsAsync(approvals, cancellationToken);
    }

    public async Task<List<ProductApprovalDto>> GetUnderRevisionExpiring(DateTime expirationDate,
                                                                          ApprovalTypeId approvalTypeId,
                                                                          CancellationToken cancellationToken = default)
    {
        DateTime expirationStart = expirationDate.Date;
        DateTime expirationEnd = expirationStart.AddDays(1);

        // Same day window and type wildcard as GetExpired, but only for approvals flagged
        // UnderRevision.
        List<ProductApproval> approvals = await GetApprovalsUnderRevision()
                                                .Where(i => i.ApprovalTypeId == approvalTypeId || approvalTypeId == ApprovalTypeId.None)
                                                .Where(a => a.ValidToDate != null
                                                            && a.ValidToDate.Value >= expirationStart
                                                            && a.ValidToDate.Value < expirationEnd)
                                                .ToListAsync(cancellationToken);

        return await ToDtosWithProductGroupsAsync(approvals, cancellationToken);
    }

    private async Task<List<ProductApprovalDto>> ToDtosWithProductGroupsAsync(List<ProductApproval> approvals,
                                                                              CancellationToken cancellationToken)
    {
        // Returning early skips a product group query that would have an empty id list.
        if (approvals.Count == 0)
            return [];

        List<int> approvalIds = approvals.Select(approval => approval.Id).ToList();
        // Product groups are fetched in a separate query keyed by the approval ids, rather than
        // included in the approval query. The id list is translated into an IN filter.
        List<ProductApprovalProductGroup> productGroupLinks = await _dbContext.ProductApprovalProductGroups
                                                                             .AsNoTracking()
                                                                             .Include(link => link.ProductGroup)
                                                                             .Where(link => approvalIds.Contains(link.ProductApprovalId))
                                                                             .ToListAsync(cancellationToken);
        // An ILookup yields an empty sequence for a missing key. An approval with no product group
        // links therefore gets an empty collection, never a failed lookup.
        ILookup<int, ProductApprovalProductGroup> linksByApprovalId = productGroupLinks.ToLookup(link => link.ProductApprovalId);

        // Only the product group links are supplied. The other related collections passed to the
        // mapper are null for these notification results.
        return approvals.Select(approval => ProductApprovalMapper.ToProductApprovalDto(
                                    approval,
                                    null,
                                    null,
                                    linksByApprovalId[approval.Id],
                                    null,
                                    null))
                        .ToList();
    }

    public async Task<int> SetApprovalStatusesAsync(IReadOnlyCollection<int> ids,
                                                    int statusId,
                                                    CancellationToken cancellationToken = default)
    {
        // An empty id collection returns 0 without touching the database.
        if (ids.Count == 0)
            return 0;

        // The query is tracked, unlike the reads, so the changes made by SetApprovalStatus are
        // detected and written by SaveChangesAsync.
        List<ProductApproval> approvalsToUpdate = await _dbContext.ProductApprovals
                                                                   .Where(pa => ids.Contains(pa.Id))
                                                                   .ToListAsync(cancellationToken);

        foreach (ProductApproval approval in approvalsToUpdate)
            approval.SetApprovalStatus(statusId);

        await _dbContext.SaveChangesAsync(cancellationToken);
        // Ids with no matching row are silently skipped. For example, 3 ids with only 2 existing
        // approvals update and return 2.
        return approvalsToUpdate.Count;
    }

    public async Task<int> SetRenewalSentDatesAsync(IReadOnlyCollection<int> ids,
                                                    DateTime sentAt,
                                                    CancellationToken cancellationToken = default)
    {
        if (ids.Count == 0)
            return 0;

        // ExecuteUpdateAsync sends a single UPDATE without loading entities or calling
        // SaveChanges, and returns the number of affected rows. Entities already tracked by this
        // context keep their old RenewalSentDate in memory.
        return await _dbContext.ProductApprovals
                    .Where(approval => ids.Contains(approval.Id))
                    .ExecuteUpdateAsync(setters => setters.SetProperty(approval => approval.RenewalSentDate, sentAt),
                                        cancellationToken);
    }

    /// <summary>
    /// The discriminator check leaves out rows that belong to types derived from ProductApproval.
    /// Holder is only filtered here, not included, so callers that map holders must add their own
    /// Include.
    /// </summary>
    private IQueryable<ProductApproval> GetApprovals()
    {
        return _dbContext.ProductApprovals
                        .AsNoTracking()
                        .Where(a => a.Discriminator == nameof(ProductApproval))
                        .Where(a => a.ApprovalStatusId == (int)ApprovalStatusId.Valid)
                        .Where(i => !i.UnderRevision)
                        .Where(a => a.ApprovalOfficer != null)
                        .Where(a => a.Holder != null && !string.IsNullOrEmpty(a.Holder.Name));
    }

    /// <summary>
    /// This mirrors GetApprovals with UnderRevision required instead of excluded. It carries its
    /// own includes because it is not built on GetApprovalsWithHolder, and unlike that query it
    /// does not load HolderContact.
    /// </summary>
    private IQueryable<ProductApproval> GetApprovalsUnderRevision()
    {
        return _dbContext.ProductApprovals
                        .AsNoTracking()
                        .Where(a => a.Discriminator == nameof(ProductApproval))
                        .Where(a => a.ApprovalStatusId == (int)ApprovalStatusId.Valid)
                        .Where(i => i.UnderRevision)
                        .Where(a => a.ApprovalOfficer != null)
                        .Where(a => a.Holder != null && !string.IsNullOrEmpty(a.Holder.Name))
                        .Include(i => i.Holder)
                        .Include(i => i.ApprovalType)
                        .Include(i => i.RevisionOfficer);
    }

    /// <summary>
    /// Adds the navigations that the mapper reads for expired approvals on top of the shared base
    /// filters.
    /// </summary>
    private IQueryable<ProductApproval> GetApprovalsWithHolder()
    {
        return GetApprovals()
                .Include(i => i.Holder)
                .Include(i => i.HolderContact)
                .Include(i => i.ApprovalType)
                .Include(i => i.RevisionOfficer);
    }
}
