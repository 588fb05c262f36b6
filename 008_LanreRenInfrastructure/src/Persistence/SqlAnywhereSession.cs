namespace LanreRen.Infrastructure.Persistence;

/// <summary>
/// Process-wide SQL Anywhere state set by DatabaseProvider.Use: whether the current contexts run on
/// SQL Anywhere (over ODBC, behind the SQLite provider) and the ODBC connection string they use.
/// Code that sees IsSqlite() checks Enabled first.
/// </summary>
public static class SqlAnywhereSession
{
    public static bool Enabled { get; set; }

    public static string? OdbcConnection { get; set; }
}
