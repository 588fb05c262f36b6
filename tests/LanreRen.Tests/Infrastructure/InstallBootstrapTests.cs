/*
 * Exercises installation and upgrade against SQLite. A class fixture supplies one demo-seeded
 * database that tests either read in place or copy before changing, so changes do not leak between
 * tests. The tests provision a company twice, drop a table or a column to mimic an older schema
 * and then upgrade it, hold an exclusive lock so the schema probe fails, and reseed a demo pack
 * with force. Helpers count rows across core tables, list a user's role codes per company, and
 * check stored password hashes.
 */
using System.Security.Cryptography;
using LanreRen.BuildingBlocks;
using LanreRen.Infrastructure.Persistence;
using LanreRen.Infrastructure.Seed;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Tests.Infrastructure;

public class InstallBootstrapTests : IClassFixture<DemoSeededDatabase>
{
    /// <summary>
    /// Shared by every test in the class, so tests that alter schema or rows work on _demo.Copy()
    /// and leave this database untouched.
    /// </summary>
    private readonly DemoSeededDatabase _demo;

    public InstallBootstrapTests(DemoSeededDatabase demo) => _demo = demo;

    [Fact]
    public async Task Demo_seeding_of_a_fresh_schema_creates_the_demo_tenant_company_and_administrator()
    {
        // Reads the fixture database in place, which is safe only because this test makes no
        // changes.
        await using var db = _demo.Open();

        var tenant = await db.Tenants.SingleAsync();
        Assert.Equal((DatabaseSeeder.DemoTenantId, "DEMO"), (tenant.Id, tenant.Code));
        var company = await db.Companies.SingleAsync(c => c.Id == DatabaseSeeder.DemoCompanyId);
        Assert.Equal(("DEMO-CO", tenant.Id), (company.Code, company.TenantId));
        var admin = await db.Users.SingleAsync(u => u.Email == "admin@demo.local");
        Assert.True(admin.IsActive);
        Assert.True(HashMatches(admin.PasswordHash, "ChangeMe!123"));
        Assert.Contains("administrator", await RoleCodesAsync(db, admin.Id, company.Id));
    }

    [Fact]
    public async Task BootstrapAsync_provisions_the_company_once_and_a_rerun_only_resyncs_the_administrator()
    {
        // Starts from an empty database, so the first bootstrap has to create every row.
        using var temp = new TempSqliteDatabase();
        var first = new CompanyProvisionRequest
        {
            TenantCode = "ACME", CompanyCode = "ACME-01", CompanyName = "Acme Trading",
            AdminEmail = "boss@acme.test", AdminPassword = "First#Pass1",
        };
        // The asserts below show what the rerun does. Company code and name keep the first values.
        // The administrator's email, display name and password are taken from the rerun, with the
        // email trimmed.
        var rerun = new CompanyProvisionRequest
        {
            TenantCode = " ACME ", CompanyCode = "OTHER", CompanyName = "Other",
            AdminEmail = " new@acme.test ", AdminPassword = "Second#Pass2", AdminDisplayName = "New Boss",
        };

        await InstallBootstrapper.BootstrapAsync(temp.Connection, DatabaseProvider.Sqlite, first, loadSampleData: false, loadActivityCoa: false);
        await InstallBootstrapper.BootstrapAsync(temp.Connection, DatabaseProvider.Sqlite, rerun, loadSampleData: false, loadActivityCoa: false);

        await using var db = temp.Open();
        var tenant = await db.Tenants.SingleAsync();
        // Each table holds a single row whose Ids come from the first request, so the rerun
        // created no second tenant, company, branch or user.
        Assert.Equal((first.TenantId, "ACME"), (tenant.Id, tenant.Code));
        var company = await db.Companies.SingleAsync();
        Assert.Equal((first.CompanyId, tenant.Id, "ACME-01", "Acme Trading"), (company.Id, company.TenantId, company.Code, company.Name));
        Assert.Equal(first.BranchId, (await db.Branches.SingleAsync()).Id);
        var admin = await db.Users.SingleAsync();
        Assert.Equal((first.AdminUserId, "new@acme.test", "New Boss"), (admin.Id, admin.Email, admin.DisplayName));
        Assert.True(HashMatches(admin.PasswordHash, "Second#Pass2"));
        Assert.Contains("administrator", await RoleCodesAsync(db, admin.Id, company.Id));
    }

    [Fact]
    public async Task UpgradeExistingDatabaseAsync_adds_what_an_older_schema_lacks_and_keeps_every_row()
    {
        using var copy = _demo.Copy();
        int[] before;
        await using (var old = copy.Open())
        {
            // Counts are taken before the drop so the upgrade can be shown to neither lose nor add
            // rows in the core tables.
            before = await RowCountsAsync(old);
            // Dropping one table leaves exactly one pending schema change, which is why
            // PendingBefore is expected to be 1.
            await old.Database.ExecuteSqlRawAsync("DROP TABLE fin_api_idempotency");
        }

        var summary = await InstallBootstrapper.UpgradeExistingDatabaseAsync(copy.Connection, DatabaseProvider.Sqlite);

        Assert.Equal((1, 0), (summary.PendingBefore, summary.PendingAfter));
        Assert.NotNull(summary.LastUpgradeAt);
        await using var db = copy.Open();
        Assert.Equal(before, await RowCountsAsync(db));
        // The recreated table comes back empty, since its old rows went with the drop.
        Assert.Equal(0, await db.FinApiIdempotencyRecords.CountAsync());
    }

    [Fact]
    public async Task Upgrade_adds_a_missing_not_null_date_column_to_a_table_that_holds_rows()
    {
        using var copy = _demo.Copy();
        await using (var old = copy.Open())
        {
            // Dropping a column from a table that already has a row means the upgrade must add a
            // non-null date column to existing data, and the demo tenant ends up with
            // DateTimeOffset.MinValue.
            await old.Database.ExecuteSqlRawAsync("ALTER TABLE tenants DROP COLUMN CreatedAt");
        }

        var summary = await InstallBootstrapper.UpgradeExistingDatabaseAsync(copy.Connection, DatabaseProvider.Sqlite);

        Assert.Equal((1, 0), (summary.PendingBefore, summary.PendingAfter));
        await using var db = copy.Open();
        var tenant = await db.Tenants.SingleAsync();
        Assert.Equal(("DEMO", DateTimeOffset.MinValue), (tenant.Code, tenant.CreatedAt));
    }

    [Fact]
    public async Task A_schema_probe_that_fails_on_a_busy_database_stops_the_start_and_deletes_nothing()
    {
        using var copy = _demo.Copy();
        // Pooling=False makes disposing this connection really close it, releasing the lock before
        // the final check opens the file again.
        using (var holder = new SqliteConnection(copy.Connection + ";Pooling=False"))
        {
            holder.Open();
            using (var exclusive = holder.CreateCommand())
            {
                // In exclusive locking mode SQLite keeps the lock taken by BEGIN EXCLUSIVE after
                // the COMMIT, so other connections cannot use the file while the holder is open.
                exclusive.CommandText = "PRAGMA locking_mode=EXCLUSIVE; BEGIN EXCLUSIVE; COMMIT;";
                exclusive.ExecuteNonQuery();
            }

            var options = new DbContextOptionsBuilder<LanreRenDbContext>();
            // The one-second busy timeout makes the probe fail quickly instead of waiting on the
            // lock.
            DatabaseProvider.Use(options, copy.Connection + ";Default Timeout=1", DatabaseProvider.Sqlite);
            await using var busy = new LanreRenDbContext(options.Options, new TenantContext { BypassQueryFilters = true });
            // The probe must surface the lock error rather than treat the unreadable schema as
            // missing.
            await Assert.ThrowsAsync<SqliteException>(() => SchemaBootstrapper.EnsureCurrentSchemaAsync(busy));
        }

        await using var db = copy.Open();
        // Once the lock is gone, parties still exist, showing that the failed probe dropped or
        // rebuilt nothing.
        Assert.True(await db.Parties.AnyAsync());
    }

    [Fact]
    public async Task Bakery_year_demo_reseeded_with_force_keeps_one_set_of_stock_movements()
    {
        using var copy = _demo.Copy();
        await using var db = copy.Open();
        var branch = await db.Branches.FirstAsync(b => b.CompanyId == DatabaseSeeder.DemoCompanyId);
        var request = new CompanyProvisionRequest { TenantId = DatabaseSeeder.DemoTenantId, CompanyId = DatabaseSeeder.DemoCompanyId, BranchId = branch.Id };
        var now = new DateTimeOffset(2026, 6, 15, 0, 0, 0, TimeSpan.Zero);

        // The first run without force seeds the stock movements, and its count is the baseline.
        await ActivityBakeryYearDemoPack.EnsureAsync(db, request, now, force: false, default);
        var seeded = await db.StockLedger.CountAsync();
        // A forced rerun must replace the movements rather than append to them, so the count stays
        // the same.
        await ActivityBakeryYearDemoPack.EnsureAsync(db, request, now, force: true, default);

        Assert.Equal(seeded, await db.StockLedger.CountAsync());
    }

    /// <summary>
    /// Counts come in a fixed table order, so Assert.Equal on two arrays compares each table
    /// against its own earlier count.
    /// </summary>
    private static async Task<int[]> RowCountsAsync(LanreRenDbContext db) =>
    [
        await db.Tenants.CountAsync(), await db.Companies.CountAsync(), await db.Branches.CountAsync(),
        await db.Users.CountAsync(), await db.Parties.CountAsync(), await db.Products.CountAsync(),
        await db.Invoices.CountAsync(), await db.InvoiceLines.CountAsync(), await db.Accounts.CountAsync(),
    ];

    /// <summary>
    /// Joins role assignments to roles and keeps only those for this user in this company, so a
    /// role held in another company does not count.
    /// </summary>
    private static Task<List<string>> RoleCodesAsync(LanreRenDbContext db, Guid userId, Guid companyId) =>
        (from ur in db.UserRoles
         join r in db.Roles on ur.RoleId equals r.Id
         where ur.UserId == userId && ur.CompanyId == companyId
         select r.Code).ToListAsync();

    /// <summary>Checks a PasswordHasher string (PBKDF2-SHA256$iterations$salt$key) against a password.</summary>
    private static bool HashMatches(string hash, string password)
    {
        // The key is derived from the stored salt and iteration count and then compared with the
        // stored key. A hash with fewer than four parts throws here instead of returning false.
        var parts = hash.Split('$');
        var key = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[2]), int.Parse(parts[1]), HashAlgorithmName.SHA256, 32);
        return parts[0] == "PBKDF2-SHA256" && key.SequenceEqual(Convert.FromBase64String(parts[3]));
    }
}
