namespace BririNia.Application.Common.Transactions;

public interface IUnitOfWork
{
    // Runs the operation in one transaction and saves what it changed before committing.
    Task<T> ExecuteInTransactionAsync<T>(
        Func<CancellationToken, Task<T>> operation,
        CancellationToken cancellationToken = default);
}
