/*
 * Prepares the chosen database before it is used: SQL Anywhere has its engine started on the
 * resolved file, while SQL Server and MySQL are opened with the given credentials and, when
 * requested, get the named database created if it is missing. Progress goes to the log callback,
 * and the cancellation token is passed to each network open and command. A failed connection or an
 * invalid database name surfaces as an exception to the caller.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;
using Microsoft.Data.SqlClient;
using LanreRen.Core.Data;
using LanreRen.Core.Desktop;

namespace LanreRen.Setup;

internal static class SetupDatabaseProvisioner
{
    public static async Task EnsureAsync(SetupOptions options, string installDirectory, Action<string> log, CancellationToken ct)
    {
        // Matching uses exact case, so provider values should be in the form NormalizeProvider
        // returns, and anything else starts SQL Anywhere.
        switch (options.DbProvider)
        {
            case "SqlServer":
                await EnsureSqlServerAsync(options, log, ct);
                break;
            case "MySql":
                await EnsureMySqlAsync(options, log, ct);
                break;
            default:
                EnsureSqlAnywhere(installDirectory, options, log);
                break;
        }
    }

    private static void EnsureSqlAnywhere(string installDirectory, SetupOptions options, Action<string> log)
    {
        var dbFile = SetupConnectionBuilder.ResolveDatabaseFile(installDirectory, options);
        // An existing file is only reported, and the engine is started on it either way.
        if (File.Exists(dbFile))
            log("ملف lanreren.db موجود — لن يُحذف.");

        var engine = string.IsNullOrWhiteSpace(options.EngineName) ? "lanreren" : options.EngineName;
        SqlAnywhereRules.EnsureStarted(engine, dbFile, options.DbaUser, options.DbaPassword);
        log("SQL Anywhere جاهز: " + dbFile);
    }

    private static async Task EnsureMySqlAsync(SetupOptions options, Action<string> log, CancellationToken ct)
    {
        // No database name is passed, since the target database may not exist yet.
        var adminCs = WindowsInstallRules.BuildMysqlConnectionString(
            options.DbServer, options.DbPort, options.DbUser, options.DbPassword, null);

        await using var conn = new MySqlConnection(adminCs);
        // The connection is opened even when nothing is to be created, so a wrong server or wrong
        // credentials stop setup here.
        await conn.OpenAsync(ct);

        if (options.CreateNewDatabase)
        {
            // The name is checked before it goes into SQL text, because CREATE DATABASE cannot
            // take the name as a parameter.
            if (!WindowsInstallRules.IsSafeIdentifier(options.DbName))
                throw new InvalidOperationException("اسم قاعدة البيانات غير صالح.");

            var sql = WindowsInstallRules.CreateDatabaseSql(options.DbName);
            await using var cmd = new MySqlCommand(sql, conn);
            await cmd.ExecuteNonQueryAsync(ct);
            log("تم التحقق من قاعدة MySQL: " + options.DbName);
        }
    }

    private static async Task EnsureSqlServerAsync(SetupOptions options, Action<string> log, CancellationToken ct)
    {
        // The connection targets master because the target database may not exist yet, and quoting
        // keeps a ';' in the user or password inside one value.
        var masterCs =
            $"Server={options.DbServer};Database=master;User Id={WindowsInstallRules.QuoteValue(options.DbUser)};Password={WindowsInstallRules.QuoteValue(options.DbPassword)};TrustServerCertificate=True;Encrypt=False";

        await using var conn = new SqlConnection(masterCs);
        await conn.OpenAsync(ct);

        if (options.CreateNewDatabase)
        {
            if (!WindowsInstallRules.IsSafeIdentifier(options.DbName))
                throw new InvalidOperationException("اسم قاعدة البيانات غير صالح.");

            // IF NOT EXISTS lets repeat runs pass without error, and the name is escaped two ways:
            // ' is doubled for the string literal and ] for the bracketed identifier, so a]b
            // becomes [a]]b].
            var sql = $"IF NOT EXISTS (SELECT name FROM sys.databases WHERE name = N'{options.DbName.Replace("'", "''")}')\n" +
                      $"BEGIN\n    CREATE DATABASE [{options.DbName.Replace("]", "]]")}];\nEND";
            await using var cmd = new SqlCommand(sql, conn);
            await cmd.ExecuteNonQueryAsync(ct);
            log("تم التحقق من قاعدة SQL Server: " + options.DbName);
        }
    }
}
