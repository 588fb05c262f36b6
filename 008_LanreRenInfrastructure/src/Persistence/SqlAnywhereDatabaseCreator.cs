using System.Data.Odbc;
using Microsoft.EntityFrameworkCore.Storage;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>
/// EnsureCreated for SQL Anywhere over ODBC. The database file itself is made by the setup (the
/// engine's own tools), so this creator only checks that it is reachable and whether it holds
/// tables; the tables are then created from the model as on any relational provider.
/// </summary>
public sealed class SqlAnywhereDatabaseCreator : RelationalDatabaseCreator
{
    public SqlAnywhereDatabaseCreator(RelationalDatabaseCreatorDependencies dependencies)
        : base(dependencies)
    {
    }

    /// <summary>The database exists when an ODBC connection to it opens.</summary>
    public override bool Exists()
    {
        var connection = Dependencies.Connection;
        var wasOpen = connection.DbConnection.State == System.Data.ConnectionState.Open;
        try
        {
            if (!wasOpen)
                connection.Open();
            return true;
        }
        catch (OdbcException)
        {
            return false;
        }
        finally
        {
            if (!wasOpen)
                connection.Close();
        }
    }

    /// <summary>Counts the base tables owned by the connected user.</summary>
    public override bool HasTables()
    {
        var connection = Dependencies.Connection;
        var wasOpen = connection.DbConnection.State == System.Data.ConnectionState.Open;
        if (!wasOpen)
            connection.Open();
        try
        {
            using var command = connection.DbConnection.CreateCommand();
            command.CommandText = "SELECT COUNT(1) FROM SYS.SYSTABLE WHERE table_type = 'BASE' AND creator = USER_ID()";
            return Convert.ToInt64(command.ExecuteScalar()) > 0;
        }
        finally
        {
            if (!wasOpen)
                connection.Close();
        }
    }

    public override void Create()
        => throw new InvalidOperationException(
            "The SQL Anywhere database cannot be reached over ODBC. It is created by the setup and its engine must be running.");

    public override void Delete()
        => throw new NotSupportedException("SQL Anywhere databases are never dropped by the program.");
}
