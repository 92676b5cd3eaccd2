/*
 * Keeps ETA approval numbers unique in two steps: a query check before saving, and a save wrapper
 * that turns a violation of the unique index into the same DuplicateApprovalNumberException. Two
 * concurrent requests can both pass the check, and the index catch covers that case. Callers check
 * first and then save through the wrapper instead of calling SaveChangesAsync directly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.Persistence.Reliability;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ProductApprovalNumberGuard
{
    /// <summary>
    /// Must match the unique index name in the database. Otherwise the classifier does not match,
    /// and duplicates surface as a plain DbUpdateException.
    /// </summary>
    private const string EtaApprovalNumberIndexName = "IX_Approvals_ApprovalTypeId_Number";

    private readonly CertContext _dbContext;

    public ProductApprovalNumberGuard(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task EnsureProductApprovalNumberIsUniqueAsync(
        ApprovalTypeId approvalTypeId,
        string number,
        int? excludeApprovalId = null,
        CancellationToken cancellationToken = default)
    {
        // Only ETA numbers are checked, and every other type returns without a query. A blank ETA
        // number is rejected as missing.
        if (approvalTypeId != ApprovalTypeId.Eta)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(number))
        {
            throw new DuplicateApprovalNumberException("ETA-nummer er påkrevd.");
        }

        // excludeApprovalId lets an update skip its own row, so approval 7 keeping its number
        // finds no other row and passes. Whether letter case matters in the comparison depends on
        // the database collation.
        var duplicateExists = await _dbContext.ProductApprovals
            .AnyAsync(approval =>
                    approval.ApprovalTypeId == ApprovalTypeId.Eta
                    && approval.Number == number
                    && (!excludeApprovalId.HasValue || approval.Id != excludeApprovalId.Value),
                cancellationToken);

        if (duplicateExists)
        {
            throw new DuplicateApprovalNumberException($"ETA-nummeret '{number}' finnes allerede.");
        }
    }

    public async Task SaveChangesWithApprovalNumberGuardAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Only a DbUpdateException that the classifier matches to this index or its columns
            // becomes a duplicate-number error, and the original exception is kept as the inner
            // exception. Any other failure propagates unchanged.
            await _dbContext.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException exception) when (PersistenceErrorClassifier.IsExpectedUniqueConstraintViolation(
                exception,
                EtaApprovalNumberIndexName,
                "Approvals.ApprovalTypeId, Approvals.Number"))
        {
            throw new DuplicateApprovalNumberException("ETA-nummeret finnes allerede.", exception);
        }
    }
}
