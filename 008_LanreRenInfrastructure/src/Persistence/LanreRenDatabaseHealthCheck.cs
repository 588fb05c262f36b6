/*
 * Reports whether the configured database answers a trivial query, returning a success flag, the
 * provider name, the elapsed milliseconds and, on failure, a code and a short message. SQL
 * Anywhere is probed over ODBC through SqlAnywhereRules with the injected connection options.
 * Every other provider is probed through a LanreRenDbContext taken from a fresh DI scope.
 */
using System.Diagnostics;
using LanreRen.Core.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace LanreRen.Infrastructure.Persistence;

public sealed class LanreRenDatabaseHealthCheck : IDatabaseHealthCheck
{
    private readonly DatabaseRuntime _runtime;
    private readonly IServiceScopeFactory _scopeFactory;
    /// <summary>
    /// Optional. When the SQL Anywhere provider is active but this is null, the probe fails with
    /// NOT_CONFIGURED instead of attempting a connection.
    /// </summary>
    private readonly SqlAnywhereConnectionOptions? _sqlAnywhere;

    public LanreRenDatabaseHealthCheck(
        DatabaseRuntime runtime,
        IServiceScopeFactory scopeFactory,
        SqlAnywhereConnectionOptions? sqlAnywhere = null)
    {
        _runtime = runtime;
        _scopeFactory = scopeFactory;
        _sqlAnywhere = sqlAnywhere;
    }

    public async Task<DatabaseHealthResult> ProbeAsync(CancellationToken cancellationToken = default)
    {
        // Started before any check, so every result, including early NOT_CONFIGURED failures and
        // caught exceptions, carries the time spent up to that point.
        var sw = Stopwatch.StartNew();
        try
        {
            // The provider match is case-insensitive, so "sqlanywhere" also takes this ODBC path.
            if (string.Equals(_runtime.Provider, "SqlAnywhere", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(SqlAnywhereSession.OdbcConnection))
                {
                    return Fail(_runtime.Provider, sw, "NOT_CONFIGURED", "SQL Anywhere ODBC connection is not initialized.");
                }

                var options = _sqlAnywhere;
                if (options is null)
                {
                    return Fail(_runtime.Provider, sw, "NOT_CONFIGURED", "SQL Anywhere connection options are not initialized.");
                }

                // The configured connection is passed only when UseConfiguredConnection is set.
                // The scalar value is discarded; only success matters.
                if (!SqlAnywhereRules.TryExecuteScalar(
                        options.Deployment,
                        "SELECT 1",
                        options.User,
                        options.Password,
                        options.UseConfiguredConnection ? options.ConfiguredConnection : null,
                        options.ConfiguredDsn,
                        out _))
                {
                    return Fail(_runtime.Provider, sw, "DATABASE_CONNECTION_ERROR", "ODBC probe failed.");
                }

                return Ok(_runtime.Provider, sw);
            }

            // The scope, and the context resolved from it, are disposed when the probe returns.
            await using var scope = _scopeFactory.CreateAsyncScope();
            var db = scope.ServiceProvider.GetRequiredService<LanreRenDbContext>();
            if (!await db.Database.CanConnectAsync(cancellationToken))
            {
                return Fail(_runtime.Provider, sw, "DATABASE_CONNECTION_ERROR", "CanConnect returned false.");
            }

            // After CanConnect succeeds, SELECT 1 is also executed; any error from it is caught
            // below and reported as a connection error.
            await db.Database.ExecuteSqlRawAsync("SELECT 1", cancellationToken);
            return Ok(_runtime.Provider, sw);
        }
        catch (Exception ex)
        {
            // Catches everything, including cancellation, and reports only the exception type
            // name, never its message.
            return Fail(_runtime.Provider, sw, "DATABASE_CONNECTION_ERROR", ex.GetType().Name);
        }
    }

    private static DatabaseHealthResult Ok(string provider, Stopwatch sw) =>
        new(true, provider, sw.ElapsedMilliseconds, null, null);

    private static DatabaseHealthResult Fail(string provider, Stopwatch sw, string code, string message) =>
        new(false, provider, sw.ElapsedMilliseconds, code, message);
}
