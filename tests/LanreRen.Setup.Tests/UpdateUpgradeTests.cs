/*
 * Two tests cover reading back an installed appsettings.Production.json. The first writes SQL
 * Anywhere settings and checks that SqlAnywhereDeployment.Load and ProductionSettingsLoader read
 * the same values, and that ResolveConnection builds a connection from them. The second provisions
 * a SQLite install and drops one table. It then runs defaults, installed settings and the upgrade
 * in that order, and checks the table is back and empty while the counted rows are kept.
 */
using System.Text.Json;
using LanreRen.Core.Data;
using LanreRen.Infrastructure.Persistence;
using LanreRen.Infrastructure.Seed;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Setup.Tests;

/// <summary>
/// The database half of UpdateEngine.UpdateAsync: role defaults, the installed settings, then the
/// schema upgrade on the installed connection. (Its file half needs the Windows installer folder.)
/// </summary>
public class UpdateUpgradeTests
{
    [Fact]
    public void The_installed_sql_anywhere_settings_are_read_back_with_the_port_written_as_text()
    {
        using var install = new TempInstallFolder();
        // Serialize quotes and escapes the path, so a backslashed Windows path still forms valid
        // JSON inside the raw string.
        var dbFile = Path.Combine(install.Folder, "data", "database", "lanreren.db");
        // With $$ only double braces interpolate, so the JSON's single braces stay literal. The
        // port and the Utf8 flag are written as strings, and both readers are expected to parse
        // the port to 2640.
        install.WriteProductionSettings($$"""
            {
              "Database": {
                "Provider": "SqlAnywhere", "SqlAnywhereMode": "NetworkServer", "SqlAnywhereFile": {{JsonSerializer.Serialize(dbFile)}},
                "SqlAnywhereEngine": "erp17", "SqlAnywhereServerHost": "srv01", "SqlAnywherePort": "2640",
                "SqlAnywhereUtf8": "true", "SqlAnywhereUser": "admin", "SqlAnywherePassword": "s3cret"
              }
            }
            """);

        var deployment = SqlAnywhereDeployment.Load(install.Folder);
        Assert.Equal((SqlAnywhereDeploymentMode.NetworkServer, "erp17", dbFile, "srv01", 2640),
            (deployment.Mode, deployment.EngineName, deployment.DatabaseFile, deployment.ServerHost, deployment.Port));

        var options = new SetupOptions();
        // Role defaults run first, so the assertions show that the values read from the file take
        // precedence over whatever the defaults filled in.
        SetupOptions.ApplyRoleDefaults(options);
        // True means the settings file was found and applied. The callback ignores whatever it is
        // passed.
        Assert.True(ProductionSettingsLoader.TryApply(install.Folder, options, _ => { }));
        Assert.Equal(("SqlAnywhere", "NetworkServer", dbFile, "erp17", 2640, "admin", "s3cret"),
            (options.DbProvider, options.SqlAnywhereMode, options.DatabaseFile, options.EngineName, options.SqlAnywherePort,
                options.DbaUser, options.DbaPassword));
        // The assertions expect the loopback address with the installed port in HOST, not the
        // configured server host srv01.
        var connection = ProductionSettingsLoader.ResolveConnection(options, install.Folder);
        Assert.Contains("HOST=127.0.0.1:2640", connection);
        Assert.Contains("DBF=" + dbFile, connection);
        Assert.Contains("UID=admin", connection);
    }

    [Fact]
    public async Task An_update_upgrades_the_installed_database_in_place_and_keeps_its_rows()
    {
        using var install = new TempInstallFolder();
        // Provisioned with sample data off and the activity chart on; this is the state the update
        // must preserve.
        await InstallBootstrapper.BootstrapAsync(install.Connection, DatabaseProvider.Sqlite,
            new SetupOptions { CompanyName = "Acme", AdminEmail = "boss@acme.test", AdminPassword = "Pa#1" }.ToProvisionRequest(),
            loadSampleData: false, loadActivityCoa: true);
        install.WriteProductionSettings($$"""
            { "Database": { "Provider": "sqlite" }, "ConnectionStrings": { "Default": {{JsonSerializer.Serialize(install.Connection)}} } }
            """);
        int[] before;
        await using (var old = Open(install.Connection))
        {
            before = await InstallProvisioningTests.RowCountsAsync(old);
            // Dropping this table leaves the schema with something for the upgrade to restore. The
            // summary assertion expects exactly one pending item before and none after.
            await old.Database.ExecuteSqlRawAsync("DROP TABLE fin_api_idempotency");
        }

        // InstallDirectory points at the temp install, and TryApply's result is not checked here;
        // the provider assertion below covers it.
        var options = new SetupOptions { InstallDirectory = install.Folder };
        SetupOptions.ApplyRoleDefaults(options);
        ProductionSettingsLoader.TryApply(install.Folder, options, _ => { });
        var summary = await InstallBootstrapper.UpgradeExistingDatabaseAsync(
            ProductionSettingsLoader.ResolveConnection(options, install.Folder), options.DbProvider);

        Assert.Equal(DatabaseProvider.Sqlite, options.DbProvider);
        Assert.Equal((1, 0), (summary.PendingBefore, summary.PendingAfter));
        await using var db = Open(install.Connection);
        Assert.Equal(before, await InstallProvisioningTests.RowCountsAsync(db));
        Assert.Equal(0, await db.FinApiIdempotencyRecords.CountAsync());
    }

    private static LanreRenDbContext Open(string connection)
    {
        // Clears the pool so each context starts on a new connection to the file, not one pooled
        // from an earlier step.
        SqliteConnection.ClearAllPools();
        var builder = new DbContextOptionsBuilder<LanreRenDbContext>();
        DatabaseProvider.Use(builder, connection, DatabaseProvider.Sqlite);
        return new LanreRenDbContext(builder.Options, new BuildingBlocks.TenantContext { BypassQueryFilters = true });
    }
}
