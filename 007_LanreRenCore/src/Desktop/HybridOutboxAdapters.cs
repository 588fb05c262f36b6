/*
 * Declares desktop contracts for queuing hybrid commands, registering idempotency keys with a
 * time-to-live, and reading a sync snapshot that can be refreshed on demand.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Desktop;

/// <summary>
/// Hybrid desktop command queue over <see cref="HybridCommand"/>.
/// </summary>
public interface ICommandQueue
{
    Task EnqueueAsync(HybridCommand command, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a read-only list, so callers cannot add or remove entries through it.
    /// </summary>
    Task<IReadOnlyList<HybridCommand>> PeekPendingAsync(CancellationToken cancellationToken = default);
}

public interface IIdempotencyKeyStore
{
    /// <summary>
    /// The bool result tells whether this key was registered; the ttl sets how long it is kept.
    /// </summary>
    Task<bool> TryRegisterAsync(string key, TimeSpan ttl, CancellationToken cancellationToken = default);
}

public interface ISyncStatus
{
    HybridSyncSnapshot Current { get; }
    Task RefreshAsync(CancellationToken cancellationToken = default);
}
