/*
 * Contract for creating open database connections and naming their provider.
 */
using System.Data.Common;

namespace LanreRen.Core.Data;

public interface IDbConnectionFactory
{
    string Provider { get; }

    ValueTask<DbConnection> CreateOpenConnectionAsync(CancellationToken cancellationToken = default);
}
