using System.Data.Common;
using System.Data.Odbc;
using Microsoft.EntityFrameworkCore.Storage;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>
/// The EF connection for SQL Anywhere: the SQLite provider builds the SQL, but every command runs
/// on an ODBC connection to the engine, opened from SqlAnywhereSession.OdbcConnection.
/// </summary>
public sealed class SqlAnywhereRelationalConnection : RelationalConnection
{
    public SqlAnywhereRelationalConnection(RelationalConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override DbConnection CreateDbConnection()
    {
        var connection = SqlAnywhereSession.OdbcConnection;
        if (string.IsNullOrWhiteSpace(connection))
            throw new InvalidOperationException("SQL Anywhere ODBC connection is not initialized.");
        return new OdbcConnection(connection);
    }
}
