/*
 * Contract for running an asynchronous action, with or without a result, as one unit of work.
 */
namespace LanreRen.Core.Data;

public interface IUnitOfWork
{
    Task ExecuteAsync(Func<CancellationToken, Task> action, CancellationToken cancellationToken = default);
    Task<T> ExecuteAsync<T>(Func<CancellationToken, Task<T>> action, CancellationToken cancellationToken = default);
}
