/*
 * Records for a queued command and a sync status snapshot, plus do-nothing implementations of
 * ICommandQueue, ISyncStatus and IIdempotencyKeyStore that keep no state and report an offline,
 * empty queue.
 */
namespace LanreRen.Core.Desktop;

public sealed record HybridCommand(
    string Name,
    string PayloadJson,
    DateTimeOffset QueuedAt,
    string? IdempotencyKey = null);

public sealed record HybridSyncSnapshot(
    string Mode,
    bool Online,
    int PendingCommands,
    DateTimeOffset? LastSyncAt,
    string? LastError = null);

public sealed class NullCommandQueue : ICommandQueue
{
    public Task EnqueueAsync(HybridCommand command, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    /// <summary>
    /// Always returns an empty list, because EnqueueAsync discards every command; this matches the
    /// zero PendingCommands that NullSyncStatus reports.
    /// </summary>
    public Task<IReadOnlyList<HybridCommand>> PeekPendingAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<HybridCommand>>(Array.Empty<HybridCommand>());
}

public sealed class NullSyncStatus : ISyncStatus
{
    public HybridSyncSnapshot Current { get; } = new(
        Mode: "Hybrid",
        Online: false,
        PendingCommands: 0,
        LastSyncAt: null,
        LastError: null);

    public Task RefreshAsync(CancellationToken cancellationToken = default)
        => Task.CompletedTask;
}

public sealed class NullIdempotencyKeyStore : IIdempotencyKeyStore
{
    /// <summary>
    /// Returns true for every key and ignores ttl, so callers treat each key as newly registered
    /// and never detect a duplicate.
    /// </summary>
    public Task<bool> TryRegisterAsync(
        string key,
        TimeSpan ttl,
        CancellationToken cancellationToken = default)
        => Task.FromResult(true);
}
