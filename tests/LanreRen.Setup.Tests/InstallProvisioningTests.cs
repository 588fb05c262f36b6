/*
 * Checks that a database provisioned by the installer survives the host's first start unchanged.
 * The install step bootstraps a SQLite file from parsed setup arguments, and the test snapshots
 * the row counts. It then writes the Setup section the installer leaves behind and runs the schema
 * check and seeding the way the host does. The counts must match, the single tenant, company and
 * admin must carry the provisioning request's ids and names, and no demo tenant may appear.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Infrastructure.Persistence;
using LanreRen.Infrastructure.Seed;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace LanreRen.Setup.Tests;

public class InstallProvisioningTests
{
    [Fact]
    public async Task The_host_starting_on_a_provisioned_database_keeps_the_setups_company_and_adds_no_second_one()
    {
        using var install = new TempInstallFolder();
        // The admin password keeps its inner equals sign, since Parse splits an argument only at
        // its first one.
        var options = SetupOptions.Parse(
        [
            "/SILENT", "COMPANY=Acme Trading", "ADMINEMAIL=boss@acme.test", "ADMINPASSWORD=Pa=ss#1", "ACTIVITYCOA=1",
        ]);
        var request = options.ToProvisionRequest();

        // The install's provisioning step, on SQLite instead of the embedded engine.
        await InstallBootstrapper.BootstrapAsync(install.Connection, DatabaseProvider.Sqlite, request,
            options.LoadSampleData, options.LoadActivityCoa);
        // The using block disposes this context before the host step opens its own context on the
        // same file.
        int[] provisioned;
        await using (var db = Open(install))
            provisioned = await RowCountsAsync(db);

        // The host's start: the Setup section the installer writes, then schema and seeding.
        install.WriteProductionSettings("""
            { "Setup": { "ProvisionedFromSetup": true, "LoadSampleData": false, "LoadActivityCoa": true } }
            """);
        var configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(install.Folder, "appsettings.Production.json"))
            .Build();
        // The rest of the test rests on this: ProvisionedFromSetup true in the written file must
        // yield SeedMode.Provisioned with the flag carried through.
        var seed = SeedOptions.FromConfiguration(configuration);
        Assert.Equal((SeedMode.Provisioned, true), (seed.Mode, seed.ProvisionedFromSetup));
        await using (var host = Open(install))
        {
            await SchemaBootstrapper.EnsureCurrentSchemaAsync(host);
            await DatabaseSeeder.SeedAsync(host, seed);
        }

        await using var after = Open(install);
        // Equal arrays mean neither the schema check nor the seeder added or removed rows in any
        // of the seven counted tables.
        Assert.Equal(provisioned, await RowCountsAsync(after));
        // SingleAsync throws on zero or several rows, so this also proves there is exactly one
        // tenant.
        var tenant = await after.Tenants.SingleAsync();
        Assert.Equal((request.TenantId, "MAIN", "Acme Trading"), (tenant.Id, tenant.Code, tenant.Name));
        var company = await after.Companies.SingleAsync();
        Assert.Equal((request.CompanyId, tenant.Id, "CO-01", "Acme Trading"), (company.Id, company.TenantId, company.Code, company.Name));
        var admin = await after.Users.SingleAsync();
        Assert.Equal((request.AdminUserId, "boss@acme.test", true), (admin.Id, admin.Email, admin.IsActive));
        Assert.False(await after.Tenants.AnyAsync(t => t.Id == DatabaseSeeder.DemoTenantId));
    }

    /// <summary>
    /// Each call builds a fresh context on the install's file. BypassQueryFilters keeps the counts
    /// and Single queries from being narrowed by tenant filters.
    /// </summary>
    private static LanreRenDbContext Open(TempInstallFolder install)
    {
        var builder = new DbContextOptionsBuilder<LanreRenDbContext>();
        DatabaseProvider.Use(builder, install.Connection, DatabaseProvider.Sqlite);
        return new LanreRenDbContext(builder.Options, new TenantContext { BypassQueryFilters = true });
    }

    /// <summary>
    /// Counts seven tables in a fixed order, so two snapshots compare element by element. It is
    /// internal because UpdateUpgradeTests reuses it around an upgrade.
    /// </summary>
    internal static async Task<int[]> RowCountsAsync(LanreRenDbContext db) =>
    [
        await db.Tenants.CountAsync(), await db.Companies.CountAsync(), await db.Branches.CountAsync(),
        await db.Users.CountAsync(), await db.Roles.CountAsync(), await db.UserRoles.CountAsync(),
        await db.Accounts.CountAsync(),
    ];
}
