/*
 * Runs caller work inside a single database transaction on the scoped LanreRenDbContext. The work
 * is wrapped in the context's execution strategy, so a retrying strategy replays the whole
 * transaction. The two ExecuteAsync overloads commit when the action completes, and roll back and
 * rethrow on any exception. ExecuteForResultAsync commits or rolls back based on the HTTP status
 * of the returned IResult.
 */
using LanreRen.Core.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Persistence;

public sealed class LanreRenUnitOfWork : IUnitOfWork
{
    private readonly LanreRenDbContext _db;

    public LanreRenUnitOfWork(LanreRenDbContext db) => _db = db;

    public async Task ExecuteAsync(Func<CancellationToken, Task> action, CancellationToken cancellationToken = default)
    {
        // The transaction is opened inside the strategy delegate, so on a retry the action runs
        // again in a fresh transaction and must tolerate being repeated.
        var strategy = _db.Database.CreateExecutionStrategy();
        await strategy.ExecuteAsync(async () =>
        {
            await using var tx = await _db.Database.BeginTransactionAsync(cancellationToken);
            try
            {
                await action(cancellationToken);
                await tx.CommitAsync(cancellationToken);
            }
            catch
            {
                await tx.RollbackAsync(cancellationToken);
                throw;
            }
        });
    }

    public async Task<T> ExecuteAsync<T>(Func<CancellationToken, Task<T>> action, CancellationToken cancellationToken = default)
    {
        var strategy = _db.Database.CreateExecutionStrategy();
        return await strategy.ExecuteAsync(async () =>
        {
            await using var tx = await _db.Database.BeginTransactionAsync(cancellationToken);
            try
            {
                var result = await action(cancellationToken);
                await tx.CommitAsync(cancellationToken);
                return result;
            }
            catch
            {
                await tx.RollbackAsync(cancellationToken);
                throw;
            }
        });
    }

    /// <summary>Runs handler logic in one transaction; rolls back when the API result carries a non-success status code.</summary>
    public async Task<IResult> ExecuteForResultAsync(
        Func<CancellationToken, Task<IResult>> action,
        CancellationToken cancellationToken = default)
    {
        // There is no catch here: if the action throws, await using disposes the uncommitted
        // transaction and the exception propagates.
        var strategy = _db.Database.CreateExecutionStrategy();
        return await strategy.ExecuteAsync(async () =>
        {
            await using var tx = await _db.Database.BeginTransactionAsync(cancellationToken);
            var result = await action(cancellationToken);
            if (IsSuccessResult(result))
            {
                await tx.CommitAsync(cancellationToken);
            }
            else
            {
                await tx.RollbackAsync(cancellationToken);
            }

            return result;
        });
    }

    /// <summary>
    /// A status of null or 200–299 counts as success, as does any result that exposes no status
    /// code. For example, 204 commits while 400 or 404 rolls back.
    /// </summary>
    private static bool IsSuccessResult(IResult result)
    {
        if (result is IStatusCodeHttpResult statusResult)
        {
            var code = statusResult.StatusCode;
            return code is null or (>= 200 and < 300);
        }

        return true;
    }
}
