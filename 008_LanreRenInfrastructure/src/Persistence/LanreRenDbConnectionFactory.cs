/*
 * Opens a new database connection for the configured provider and returns it already open, leaving
 * the caller to own it. SQL Anywhere goes over ODBC, using a connection string from the injected
 * options or from the session. The other providers get their native ADO.NET connection built from
 * the shared connection string.
 */
using System.Data.Common;
using System.Data.Odbc;
using IBM.Data.Db2;
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using LanreRen.Core.Data;
using MySqlConnector;
using Npgsql;
using Oracle.ManagedDataAccess.Client;

namespace LanreRen.Infrastructure.Persistence;

public sealed class LanreRenDbConnectionFactory : IDbConnectionFactory
{
    private readonly DatabaseRuntime _runtime;
    private readonly DatabaseConnectionSettings _settings;
    private readonly SqlAnywhereConnectionOptions? _sqlAnywhere;

    public LanreRenDbConnectionFactory(
        DatabaseRuntime runtime,
        DatabaseConnectionSettings settings,
        SqlAnywhereConnectionOptions? sqlAnywhere = null)
    {
        _runtime = runtime;
        _settings = settings;
        _sqlAnywhere = sqlAnywhere;
    }

    public string Provider => _runtime.Provider;

    public async ValueTask<DbConnection> CreateOpenConnectionAsync(CancellationToken cancellationToken = default)
    {
        // This check is case-insensitive, but the switch below matches provider names exactly, so
        // "sqlserver" would be rejected there as unsupported.
        if (string.Equals(_runtime.Provider, "SqlAnywhere", StringComparison.OrdinalIgnoreCase))
        {
            var odbcCs = ResolveSqlAnywhereConnectionString();
            DbConnection saConnection = new OdbcConnection(odbcCs);
            await saConnection.OpenAsync(cancellationToken);
            return saConnection;
        }

        var connection = CreateProviderConnection(_runtime.Provider, _settings.ConnectionString);
        await connection.OpenAsync(cancellationToken);
        return connection;
    }

    private string ResolveSqlAnywhereConnectionString()
    {
        // Injected options take precedence over the session string, and resolution throws only
        // when both are missing.
        if (_sqlAnywhere is not null)
        {
            return _sqlAnywhere.ResolvedConnectionString;
        }

        if (!string.IsNullOrWhiteSpace(SqlAnywhereSession.OdbcConnection))
        {
            return SqlAnywhereSession.OdbcConnection;
        }

        throw new InvalidOperationException("SQL Anywhere ODBC connection is not initialized.");
    }

    /// <summary>
    /// MySql and MariaDb share MySqlConnector. Any other name, including a differently cased
    /// spelling, throws InvalidOperationException before any connection is created.
    /// </summary>
    private static DbConnection CreateProviderConnection(string provider, string connectionString) => provider switch
    {
        "Sqlite" => new SqliteConnection(connectionString),
        "SqlServer" => new SqlConnection(connectionString),
        "PostgreSql" => new NpgsqlConnection(connectionString),
        "MySql" or "MariaDb" => new MySqlConnection(connectionString),
        "Oracle" => new OracleConnection(connectionString),
        "Db2" => new DB2Connection(connectionString),
        _ => throw new InvalidOperationException($"Unsupported database provider '{provider}'."),
    };
}
