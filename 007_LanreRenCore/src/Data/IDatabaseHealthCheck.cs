/*
 * Contract for probing the database asynchronously and returning a health result.
 */
namespace LanreRen.Core.Data;

public interface IDatabaseHealthCheck
{
    Task<DatabaseHealthResult> ProbeAsync(CancellationToken cancellationToken = default);
}
