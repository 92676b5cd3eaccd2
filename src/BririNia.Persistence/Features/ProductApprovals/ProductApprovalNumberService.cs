/*
 * Produces the next product approval number for an approval type, either as a display hint or as a
 * real allocation. An allocation first takes a SQL Server application lock owned by the current
 * transaction. Both paths end in NextProductApprovalNumberAsync, which reads the highest numeric
 * number stored for the type and adds one, subject to a per-type minimum and an optional prefix.
 * The caller must begin a transaction on the same context before allocating. The lock lasts until
 * that transaction ends, so the new number should be saved within it. Hint values are not
 * reserved, and another request can take them.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ProductApprovalNumberService : IApprovalNumberAllocator, IProductApprovalNumberHintQuery
{
    /// <summary>
    /// The Avcp SQL hard-codes this same text and its nine-character length (SUBSTRING starts at
    /// 10), so the constant and the query must change together.
    /// </summary>
    private const string AvcpPrefix = "1071-CPR-";
    private const int AllocationLockTimeoutMilliseconds = 15000;
    private readonly CertContext _dbContext;

    public ProductApprovalNumberService(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<string> AllocateNextProductApprovalNumberAsync(
        ApprovalTypeId approvalTypeId,
        CancellationToken cancellationToken)
    {
        // Types the policy does not allow are rejected before any lock is taken.
        if (!ProductApprovalNumberPolicy.IsDatabaseAllocated(approvalTypeId))
        {
            throw new ArgumentOutOfRangeException(nameof(approvalTypeId), approvalTypeId, "Approval type does not use database-allocated product approval numbers.");
        }

        // The lock is taken before the maximum is read. A second allocation of the same type
        // therefore waits, and reads only after the first transaction has committed or rolled
        // back.
        await AcquireAllocationLockAsync(approvalTypeId, cancellationToken);

        return await GetNextDatabaseAllocatedNumberAsync(approvalTypeId, cancellationToken);
    }

    public Task<string> GetNextProductApprovalNumberHintAsync(
        ApprovalTypeId approvalTypeId,
        CancellationToken cancellationToken)
    {
        // Uses the same minimums and prefix as allocation but takes no lock and needs no
        // transaction. Eta and Gb return fixed format patterns rather than a computed number, and
        // unlisted types throw.
        return approvalTypeId switch
        {
            ApprovalTypeId.Enk => NextProductApprovalNumberAsync(approvalTypeId, cancellationToken),
            ApprovalTypeId.Ekom => NextProductApprovalNumberAsync(approvalTypeId, cancellationToken, minimum: 3000),
            ApprovalTypeId.Eta => Task.FromResult("nn-nnnn"),
            ApprovalTypeId.Gb => Task.FromResult("nnnnn"),
            ApprovalTypeId.Avcp => NextProductApprovalNumberAsync(approvalTypeId, cancellationToken, minimum: 7000, prefix: AvcpPrefix),
            ApprovalTypeId.Nd => NextProductApprovalNumberAsync(approvalTypeId, cancellationToken, minimum: 50000),
            ApprovalTypeId.Glasstest => NextProductApprovalNumberAsync(approvalTypeId, cancellationToken, minimum: 10000),
            _ => throw new ArgumentOutOfRangeException(nameof(approvalTypeId), approvalTypeId, "Approval type is not supported for product approval number hints.")
        };
    }

    private Task<string> GetNextDatabaseAllocatedNumberAsync(
        ApprovalTypeId approvalTypeId,
        CancellationToken cancellationToken)
    {
        // Must stay in step with ProductApprovalNumberPolicy. A type the policy allows but this
        // switch omits passes the earlier check and only throws here, after the lock is held.
        return approvalTypeId switch
        {
            ApprovalTypeId.Enk => NextProductApprovalNumberAsync(approvalTypeId, cancellationToken),
            ApprovalTypeId.Ekom => NextProductApprovalNumberAsync(approvalTypeId, cancellationToken, minimum: 3000),
            ApprovalTypeId.Avcp => NextProductApprovalNumberAsync(approvalTypeId, cancellationToken, minimum: 7000, prefix: AvcpPrefix),
            ApprovalTypeId.Nd => NextProductApprovalNumberAsync(approvalTypeId, cancellationToken, minimum: 50000),
            ApprovalTypeId.Glasstest => NextProductApprovalNumberAsync(approvalTypeId, cancellationToken, minimum: 10000),
            _ => throw new ArgumentOutOfRangeException(nameof(approvalTypeId), approvalTypeId, "Approval type does not use database-allocated product approval numbers.")
        };
    }

    private async Task AcquireAllocationLockAsync(ApprovalTypeId approvalTypeId, CancellationToken cancellationToken)
    {
        // On any provider other than SQL Server, no lock is taken and no transaction is required.
        if (!_dbContext.Database.IsSqlServer())
        {
            return;
        }

        // With LockOwner 'Transaction', sp_getapplock needs an open transaction, so allocation
        // without one is refused up front.
        if (_dbContext.Database.CurrentTransaction is null)
        {
            throw new InvalidOperationException("Product approval number allocation requires an active database transaction.");
        }

        var connection = _dbContext.Database.GetDbConnection();
        await using var command = connection.CreateCommand();
        // Enlisting the command in the context's transaction makes that transaction own the lock,
        // so it is released on commit or rollback.
        command.Transaction = _dbContext.Database.CurrentTransaction.GetDbTransaction();
        command.CommandText = """
                              DECLARE @result int;
                              EXEC @result = sys.sp_getapplock
                                  @Resource = @resource,
                                  @LockMode = 'Exclusive',
                                  @LockOwner = 'Transaction',
                                  @LockTimeout = @lockTimeout;
                              SELECT @result;
                              """;

        var resource = command.CreateParameter();
        resource.ParameterName = "@resource";
        // One lock resource per type, built from the enum's integer value, so allocations of
        // different types do not block each other.
        resource.Value = $"BririNia:ProductApprovalNumber:{(int)approvalTypeId}";
        command.Parameters.Add(resource);

        var timeout = command.CreateParameter();
        timeout.ParameterName = "@lockTimeout";
        timeout.Value = AllocationLockTimeoutMilliseconds;
        command.Parameters.Add(timeout);

        // ExecuteScalarAsync yields the selected @result, and any value that is not an int is
        // treated as an unreadable result.
        var result = await command.ExecuteScalarAsync(cancellationToken) is int value
            ? value
            : throw new InvalidOperationException($"Could not read the product approval number allocation lock result for approval type '{approvalTypeId}'.");

        // sp_getapplock returns 0 or 1 on success and a negative value on failure. -1 means
        // timeout, and the other negatives (cancelled, deadlock victim, call error) fall through
        // to the next check.
        if (result == -1)
        {
            throw new TimeoutException($"Could not acquire product approval number allocation lock for approval type '{approvalTypeId}'. SQL Server result: {result}.");
        }

        if (result < 0)
        {
            throw new InvalidOperationException($"Could not acquire product approval number allocation lock for approval type '{approvalTypeId}'. SQL Server result: {result}.");
        }
    }

    private async Task<string> NextProductApprovalNumberAsync(
        ApprovalTypeId approvalTypeId,
        CancellationToken cancellationToken,
        int minimum = 0,
        string prefix = "")
    {
        int? highest;

        // Avcp numbers are stored with the prefix followed by digits. This query reads the digits
        // after the prefix and also accepts plain numeric values, so both forms count toward the
        // maximum. Only ProductApproval rows of this type with a non-empty number are read, and
        // non-numeric numbers become NULL, which MAX ignores.
        if (prefix == AvcpPrefix)
        {
            highest = await _dbContext.Database
                .SqlQueryRaw<int?>(
                    """
                    SELECT MAX(
                        CASE
                            WHEN pa.Number LIKE '1071-CPR-%' AND ISNUMERIC(SUBSTRING(pa.Number, 10, 100)) = 1 THEN CAST(SUBSTRING(pa.Number, 10, 100) AS INT)
                            WHEN ISNUMERIC(pa.Number) = 1 THEN CAST(pa.Number AS INT)
                            ELSE NULL
                        END
                    ) AS Value
                    FROM Approvals pa
                    WHERE pa.Discriminator = {0}
                      AND pa.ApprovalTypeId = {1}
                      AND pa.Number IS NOT NULL
                      AND pa.Number <> ''
                    """,
                    nameof(ProductApproval),
                    (int)approvalTypeId)
                .SingleOrDefaultAsync(cancellationToken);
        }
        else
        {
            // Only wholly numeric numbers count here, so a value such as "12-3456" becomes NULL
            // and is skipped. With no matching rows, MAX returns NULL.
            highest = await _dbContext.Database
                .SqlQueryRaw<int?>(
                    """
                    SELECT MAX(
                        CASE
                            WHEN ISNUMERIC(pa.Number) = 1 THEN CAST(pa.Number AS INT)
                            ELSE NULL
                        END
                    ) AS Value
                    FROM Approvals pa
                    WHERE pa.Discriminator = {0}
                      AND pa.ApprovalTypeId = {1}
                      AND pa.Number IS NOT NULL
                      AND pa.Number <> ''
                    """,
                    nameof(ProductApproval),
                    (int)approvalTypeId)
                .SingleOrDefaultAsync(cancellationToken);
        }

        // The minimum applies only when the stored maximum is below it. For Ekom, a highest of
        // 2950 gives 3000+1 = 3001, a highest of 3120 gives 3121, and no rows gives 3001. checked
        // makes an overflow past int.MaxValue throw instead of wrapping.
        var next = checked(Math.Max(minimum, highest ?? 0) + 1);

        // D4 pads to at least four digits. Enk with no rows gives "0001", and Avcp with a highest
        // of 7042 gives "1071-CPR-7043".
        return prefix + next.ToString("D4", CultureInfo.InvariantCulture);
    }
}
