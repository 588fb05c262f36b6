/*
 * Turns setup options into a provider-specific connection string and works out where the SQL
 * Anywhere database file lives. Build picks a branch from the provider value. SQL Server and MySQL
 * strings are built from the options alone, while SQL Anywhere also needs the install directory to
 * place its file. SetupDatabaseProvisioner calls ResolveDatabaseFile too, so the engine it starts
 * and the connection string point at the same file.
 */
using System;
using System.IO;
using LanreRen.Core.Data;
using LanreRen.Core.Desktop;

namespace LanreRen.Setup;

internal static class SetupConnectionBuilder
{
    /// <summary>
    /// Matching is case-sensitive, so a value such as "sqlserver" reaches the SQL Anywhere branch
    /// unless it went through NormalizeProvider first.
    /// </summary>
    public static string Build(SetupOptions options, string installDirectory)
    {
        return options.DbProvider switch
        {
            "SqlServer" => BuildSqlServer(options),
            "MySql" or "MariaDb" => BuildMySql(options),
            _ => BuildSqlAnywhere(options, installDirectory)
        };
    }

    /// <summary>
    /// Names are compared ignoring case, and any other value, including null or empty, becomes
    /// "SqlAnywhere".
    /// </summary>
    public static string NormalizeProvider(string? provider)
    {
        if (string.Equals(provider, "SqlServer", StringComparison.OrdinalIgnoreCase))
            return "SqlServer";
        if (string.Equals(provider, "MySql", StringComparison.OrdinalIgnoreCase)
            || string.Equals(provider, "mysql", StringComparison.OrdinalIgnoreCase))
            return "MySql";
        return "SqlAnywhere";
    }

    private static string BuildSqlAnywhere(SetupOptions options, string installDirectory)
    {
        var dbFile = ResolveDatabaseFile(installDirectory, options);
        // A blank engine name falls back to "lanreren"; the provisioner uses the same default so
        // both address one engine.
        var engine = string.IsNullOrWhiteSpace(options.EngineName) ? "lanreren" : options.EngineName;
        return SqlAnywhereRules.OdbcConnection(engine, dbFile, options.DbaUser, options.DbaPassword, autoStart: true);
    }

    private static string BuildSqlServer(SetupOptions options)
    {
        // User and password are quoted where needed, so a password containing ';' stays one value.
        return $"Server={options.DbServer};Database={options.DbName};User Id={WindowsInstallRules.QuoteValue(options.DbUser)};Password={WindowsInstallRules.QuoteValue(options.DbPassword)};TrustServerCertificate=True;Encrypt=False;MultipleActiveResultSets=True";
    }

    private static string BuildMySql(SetupOptions options)
        => WindowsInstallRules.BuildMysqlConnectionString(
            options.DbServer, options.DbPort, options.DbUser, options.DbPassword, options.DbName);

    /// <summary>مسار ملف lanreren.db من الإعدادات أو الجديد في الهاب.</summary>
    public static string ResolveDatabaseFile(string installDirectory, SetupOptions options)
    {
        // The default file is always under the actual install directory, not under the standard
        // one.
        var defaultPath = Path.Combine(installDirectory, "data", "database", "lanreren.db");
        var requested = options.DatabaseFile?.Trim();
        if (string.IsNullOrWhiteSpace(requested))
            return defaultPath;

        // A relative path is resolved against the process's current directory.
        var full = Path.GetFullPath(requested);
        var defaultHub = Path.GetFullPath(Path.Combine(
            WindowsInstallRules.DefaultInstallDirectory, "data", "database", "lanreren.db"));
        // A request for the file at the standard install location is redirected to the same
        // relative file here, so install directory D:\App gives D:\App\data\database\lanreren.db.
        if (full.Equals(defaultHub, StringComparison.OrdinalIgnoreCase))
            return defaultPath;

        return full;
    }
}
