/*
 * Runs an operation and saves its changes in one database transaction on the shared CertContext,
 * or inside the transaction a caller has already opened.
 */
using BririNia.Application.Common.Transactions;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.DataAccess;

public sealed class EfUnitOfWork(CertContext context) : IUnitOfWork
{
    public async Task<T> ExecuteInTransactionAsync<T>(
        Func<CancellationToken, Task<T>> operation,
        CancellationToken cancellationToken = default)
    {
        // A caller that already opened a transaction keeps it: no nested transaction.
        if (context.Database.CurrentTransaction is not null)
        {
            // In this branch the owner of the outer transaction decides on commit, so this call
            // only runs the operation and saves.
            var output = await operation(cancellationToken);
            await context.SaveChangesAsync(cancellationToken);
            return output;
        }

        // The whole transaction runs inside the execution strategy, so a retrying strategy replays
        // the operation from the start. The operation must therefore give the same result when it
        // runs more than once.
        var strategy = context.Database.CreateExecutionStrategy();
        return await strategy.ExecuteAsync(async operationCancellationToken =>
        {
            await using var transaction = await context.Database.BeginTransactionAsync(operationCancellationToken);
            var result = await operation(operationCancellationToken);
            await context.SaveChangesAsync(operationCancellationToken);
            // If anything throws before CommitAsync, the transaction is not committed, and
            // disposing it through await using rolls it back.
            await transaction.CommitAsync(operationCancellationToken);
            return result;
        }, cancellationToken);
    }
}
