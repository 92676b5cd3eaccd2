/*
 * Records a valid-to extension history row when an approval's valid-to date has been extended. It
 * carries forward the first original valid-to date recorded for that approval, or uses the
 * previous date when no extension exists yet. It then stages the entity on the shared context. The
 * row is written only when the caller saves the context.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ProductApprovalValidToExtensionWriter
{
    private readonly CertContext _dbContext;
    private readonly TimeProvider _timeProvider;

    public ProductApprovalValidToExtensionWriter(
        CertContext dbContext,
        TimeProvider? timeProvider = null)
    {
        _dbContext = dbContext;
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task AddIfNeededAsync(
        ProductApproval approval,
        ProductApprovalValidToExtensionChange extensionChange,
        int? changedByEmployeeId,
        CancellationToken cancellationToken = default)
    {
        // Changes that are not extensions add nothing.
        if (!extensionChange.HasExtension)
        {
            return;
        }

        // Precondition: when HasExtension is true, PreviousValidToDate must have a value, or
        // .Value throws.
        var originalValidToDate = await ResolveOriginalValidToDateAsync(
            approval.Id,
            extensionChange.PreviousValidToDate!.Value,
            cancellationToken);
        // ExtendedAt is taken in UTC from the injected clock.
        var history = ProductApprovalValidToExtensionHistory.Create(
            approval.Id,
            extensionChange,
            originalValidToDate,
            _timeProvider.GetUtcNow().UtcDateTime,
            changedByEmployeeId);
        // Add only stages the insert; nothing is written until SaveChanges.
        _dbContext.ProductApprovalValidToExtensions.Add(ToEntity(history));
    }

    private async Task<DateTime> ResolveOriginalValidToDateAsync(
        int approvalId,
        DateTime fallback,
        CancellationToken cancellationToken)
    {
        // Takes the earliest extension by ExtendedAt, with Id breaking ties. For example, D1
        // extended to D2 stores original D1; a later extension from D2 to D3 finds that row and
        // stores original D1 again with previous D2. The nullable cast makes "no rows" null
        // instead of a default DateTime. The query reads the database, so an extension added to
        // this context but not yet saved is not seen.
        var recordedOriginalValidToDate = await _dbContext.ProductApprovalValidToExtensions
            .AsNoTracking()
            .Where(extension => extension.ProductApprovalId == approvalId)
            .OrderBy(extension => extension.ExtendedAt)
            .ThenBy(extension => extension.Id)
            .Select(extension => (DateTime?)extension.OriginalValidToDate)
            .FirstOrDefaultAsync(cancellationToken);

        return recordedOriginalValidToDate ?? fallback;
    }

    private static ProductApprovalValidToExtension ToEntity(
        ProductApprovalValidToExtensionHistory history)
    {
        return new ProductApprovalValidToExtension
        {
            ProductApprovalId = history.ProductApprovalId,
            OriginalValidToDate = history.OriginalValidToDate,
            PreviousValidToDate = history.PreviousValidToDate,
            NewValidToDate = history.NewValidToDate,
            ExtendedAt = history.ExtendedAt,
            ExtendedByEmployeeId = history.ExtendedByEmployeeId
        };
    }
}
