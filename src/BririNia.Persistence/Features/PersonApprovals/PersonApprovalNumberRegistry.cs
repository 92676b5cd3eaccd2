/*
 * Hands out person approval numbers by recording each claimed number as a row while the caller's
 * transaction is open. Both public methods first insist on a transaction, then take an exclusive
 * SQL Server application lock owned by that transaction, so concurrent claimers wait for each
 * other until it commits or rolls back. ClaimNextAsync asks the range helper for the next number
 * of a discipline and records it only if it is reported available. TryClaimAsync reserves a given
 * number unless a claim or an approval already uses it. On other providers the lock step is
 * skipped.
 */
using BririNia.Application.Features.PersonApprovals;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using static Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions;
using static Microsoft.EntityFrameworkCore.SqlServerDatabaseFacadeExtensions;

namespace BririNia.Persistence.Features.PersonApprovals;

public sealed class PersonApprovalNumberRegistry : IPersonApprovalNumberRegistry
{
    /// <summary>
    /// Every claimer passes this same resource name, which is what makes them contend for one lock.
    /// </summary>
    private const string LockResource = "BririNia.PersonApprovalNumbers";
    /// <summary>
    /// A 15-second wait, passed to sp_getapplock in milliseconds.
    /// </summary>
    private const int LockTimeoutMilliseconds = 15_000;

    private readonly CertContext _context;
    private readonly TimeProvider _timeProvider;

    public PersonApprovalNumberRegistry(
        CertContext context,
        TimeProvider? timeProvider = null)
    {
        _context = context;
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<PersonApprovalNumberCandidate> ClaimNextAsync(
        int approvalDisciplineId,
        PersonApprovalNumberClaimOrigin origin,
        CancellationToken cancellationToken = default)
    {
        // The lock is owned by the transaction, so without one there would be nothing to hold it
        // until commit.
        RequireTransaction();
        await AcquireLockAsync(cancellationToken);

        var candidate = await PersonApprovalNumberRange.FindNextAsync(
            _context,
            approvalDisciplineId,
            cancellationToken);
        // The candidate is returned whatever its status, and only an Available one gets a claim
        // row, so callers must check Status.
        if (candidate.Status == PersonApprovalNumberCandidateStatus.Available)
        {
            await InsertClaimAsync(candidate.Number, origin, cancellationToken);
        }

        return candidate;
    }

    public async Task<bool> TryClaimAsync(
        string number,
        PersonApprovalNumberClaimOrigin origin,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(number);
        RequireTransaction();
        await AcquireLockAsync(cancellationToken);

        // The trimmed value is both checked and stored, so " A1 " and "A1" count as the same
        // number.
        var normalized = number.Trim();
        var alreadyUsed = await _context.PersonApprovalNumberClaims
            .AsNoTracking()
            .AnyAsync(claim => claim.Number == normalized, cancellationToken);
        // The approvals table is queried only when no claim row already matches.
        if (!alreadyUsed)
        {
            alreadyUsed = await _context.PersonApprovals
                .AsNoTracking()
                .AnyAsync(approval => approval.Number == normalized, cancellationToken);
        }

        if (alreadyUsed)
        {
            return false;
        }

        await InsertClaimAsync(normalized, origin, cancellationToken);
        return true;
    }

    private async Task InsertClaimAsync(
        string number,
        PersonApprovalNumberClaimOrigin origin,
        CancellationToken cancellationToken)
    {
        _context.PersonApprovalNumberClaims.Add(new PersonApprovalNumberClaim
        {
            Number = number,
            Origin = origin.ToString(),
            ClaimedAt = _timeProvider.GetUtcNow().UtcDateTime
        });
        // Saving inside the open transaction ties the claim row to the caller's commit or
        // rollback.
        await _context.SaveChangesAsync(cancellationToken);
    }

    private void RequireTransaction()
    {
        if (_context.Database.CurrentTransaction is null)
        {
            throw new InvalidOperationException(
                "Person approval numbers can only be claimed inside a transaction.");
        }
    }

    private async Task AcquireLockAsync(CancellationToken cancellationToken)
    {
        // Application locks are only available on SQL Server.
        if (!_context.Database.IsSqlServer())
        {
            return;
        }

        // sp_getapplock reports through its return code, so the batch captures it and selects it
        // as a single row; the two placeholders are sent as parameters.
        var results = await _context.Database
            .SqlQueryRaw<int>(
                "DECLARE @result int; " +
                "EXEC @result = sp_getapplock " +
                "@Resource = {0}, @LockMode = 'Exclusive', " +
                "@LockOwner = 'Transaction', @LockTimeout = {1}; " +
                "SELECT @result AS [Value];",
                LockResource,
                LockTimeoutMilliseconds)
            .ToListAsync(cancellationToken);

        // Zero or one mean the lock was granted, while negative codes mean timeout, deadlock,
        // cancellation or error.
        if (results.Count != 1 || results[0] < 0)
        {
            throw new TimeoutException(
                "Could not obtain the person approval number lock.");
        }
    }
}
