/*
 * Checks SQL Anywhere settings during setup. It binds the bundled binaries, checks for or creates
 * the database file, starts the engine and tests the DBA login. It then queries Tenants through
 * the EF Core context to report whether the database already holds data. Every outcome, including
 * thrown exceptions, comes back as a SqlAnywhereTestResult.
 */
using LanreRen.Core.Data;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Setup;

internal static class SetupConnectionValidator
{
    public static SqlAnywhereTestResult TestSqlAnywhere(string installDirectory, SetupOptions options)
    {
        try
        {
            BindSqlAnywhere(installDirectory);
            var dbPath = SetupConnectionBuilder.ResolveDatabaseFile(installDirectory, options);
            // A missing file fails only when an existing database is expected; with
            // CreateNewDatabase the file is created below.
            if (!options.CreateNewDatabase && !File.Exists(dbPath))
            {
                return new SqlAnywhereTestResult(false, $"ملف القاعدة غير موجود: {dbPath}", false);
            }

            // A blank engine name falls back to lanreren and a port of zero or less falls back to
            // 2638, and the host is always loopback.
            var engine = string.IsNullOrWhiteSpace(options.EngineName) ? "lanreren" : options.EngineName;
            var deployment = new SqlAnywhereDeployment
            {
                Mode = SqlAnywhereDeployment.ParseMode(options.SqlAnywhereMode),
                EngineName = engine,
                DatabaseFile = dbPath,
                ServerHost = "127.0.0.1",
                Port = options.SqlAnywherePort > 0 ? options.SqlAnywherePort : 2638,
                Utf8 = true
            };

            if (options.CreateNewDatabase)
            {
                SqlAnywhereRules.EnsureDatabaseFile(dbPath, options.DbaUser, options.DbaPassword, deployment.Utf8);
            }

            SqlAnywhereRules.EnsureStarted(deployment, options.DbaUser, options.DbaPassword);
            // The login is tested before EF Core opens its own connection, so a failed login
            // returns this short message.
            if (!SqlAnywhereRules.CanConnect(deployment, options.DbaUser, options.DbaPassword))
            {
                return new SqlAnywhereTestResult(false, "تعذر الاتصال — تحقق من مسار الملف وبيانات DBA.", false);
            }

            var connection = SetupConnectionBuilder.Build(options, installDirectory);
            var dbOptions = new Microsoft.EntityFrameworkCore.DbContextOptionsBuilder<LanreRenDbContext>();
            DatabaseProvider.Use(dbOptions, connection, "SqlAnywhere");
            var tenant = new BuildingBlocks.TenantContext { BypassQueryFilters = true };
            using var db = new LanreRenDbContext(dbOptions.Options, tenant);
            var hasTenants = db.Tenants.AsNoTracking().Any();
            return hasTenants
                ? new SqlAnywhereTestResult(true, "اتصال ناجح — القاعدة مهيّأة مسبقاً (سيتم الاحتفاظ بالبيانات).", true)
                : new SqlAnywhereTestResult(true, "اتصال ناجح — القاعدة فارغة وسيتم تهيئتها.", false);
        }
        catch (Exception ex)
        {
            // A failure at any step, including file creation or engine start, becomes a failed
            // result carrying the exception message.
            return new SqlAnywhereTestResult(false, ex.Message, false);
        }
    }

    private static void BindSqlAnywhere(string installDirectory)
    {
        var payload = InstallerEngine.FindPayload();
        // The payload's runtime folder is preferred over the install directory, and if the chosen
        // folder fails IsBinDirectory, ExtraBinDirectory is left unchanged.
        var bin = payload is not null
            ? Path.Combine(payload, "runtime\\sqlanywhere")
            : Path.Combine(installDirectory, "runtime\\sqlanywhere");
        if (SqlAnywhereRules.IsBinDirectory(bin))
            SqlAnywhereRules.ExtraBinDirectory = bin;
    }

    internal sealed record SqlAnywhereTestResult(
        bool Success,
        string Message,
        bool HasExistingTenants);
}
