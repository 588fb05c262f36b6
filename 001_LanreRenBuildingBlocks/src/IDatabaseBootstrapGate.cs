/*
 * Contract for reporting whether a bootstrap step completed or failed, with an awaitable wait for
 * completion.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LanreRen.BuildingBlocks;

public interface IDatabaseBootstrapGate
{
    bool IsComplete { get; }
    bool IsFailed { get; }
    string? ErrorMessage { get; }

    Task WaitForCompletionAsync(CancellationToken cancellationToken);
}
