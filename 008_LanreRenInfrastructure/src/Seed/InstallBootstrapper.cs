/*
 * Creates or refreshes an application database at install time. The first BootstrapAsync overload
 * binds the SQL Anywhere binaries shipped with the install and builds an ODBC connection string,
 * then hands off to the second. The second builds a context with query filters bypassed and brings
 * the schema current. After that it either seeds a new tenant, company and admin or, when any
 * tenant already exists, resets the earliest user of the requested tenant.
 * UpgradeExistingDatabaseAsync runs the same schema step between two previews to report pending
 * counts. Progress text goes to the optional log callback.
 */
using System.Threading;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Data;
using LanreRen.Core.Identity;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

public static class InstallBootstrapper
{
    public static Task BootstrapAsync(
        string installDirectory,
        string engineName,
        string databaseFile,
        string dbaUser,
        string dbaPassword,
        CompanyProvisionRequest company,
        bool loadSampleData,
        bool loadActivityCoa,
        Action<string>? log = null,
        CancellationToken cancellationToken = default)
    {
        // Binding runs first, so ExtraBinDirectory is already set before the connection string is
        // built and the context opens.
        BindSqlAnywhere(installDirectory);

        var connection = SqlAnywhereRules.OdbcConnection(engineName, databaseFile, dbaUser, dbaPassword, true);
        return BootstrapAsync(
            connection,
            DatabaseProvider.SqlAnywhere,
            company,
            loadSampleData,
            loadActivityCoa,
            log,
            cancellationToken);
    }

    public static async Task BootstrapAsync(
        string connection,
        string provider,
        CompanyProvisionRequest company,
        bool loadSampleData,
        bool loadActivityCoa,
        Action<string>? log = null,
        CancellationToken cancellationToken = default)
    {
        var tenantContext = new TenantContext { BypassQueryFilters = true };
        var builder = new DbContextOptionsBuilder<LanreRenDbContext>();
        // No IBM server type is passed, so a Db2 connection here defaults to LUW.
        DatabaseProvider.Use(builder, connection, provider);

        await using var db = new LanreRenDbContext(builder.Options, tenantContext);

        log?.Invoke("إنشاء هيكل قاعدة البيانات...");
        // The schema is ensured before Tenants is queried, because a fresh database has no tables
        // yet.
        await SchemaBootstrapper.EnsureCurrentSchemaAsync(db, cancellationToken);

        // Any existing tenant counts as an earlier install. A repeated run therefore only resyncs
        // the admin and never seeds a second time.
        if (await db.Tenants.AnyAsync(cancellationToken))
        {
            log?.Invoke("القاعدة مهيّأة مسبقاً — تحديث بيانات المدير...");
            await SyncProvisionedAdminAsync(db, company, log, cancellationToken);
            return;
        }

        log?.Invoke("إنشاء الشركة والمستخدم الإداري...");
        var options = new SeedOptions
        {
            Mode = SeedMode.Provisioned,
            ProvisionedFromSetup = true,
            LoadSampleData = loadSampleData,
            LoadActivityCoa = loadActivityCoa,
            Company = company
        };

        await DatabaseSeeder.SeedAsync(db, options, cancellationToken);
        log?.Invoke("اكتملت تهيئة قاعدة البيانات.");
    }

    /// <summary>
    /// Brings an existing database up to the program's schema during an update: additive only, no
    /// tenant or company is created. Reports what was pending before and what is left after.
    /// </summary>
    public static async Task<DatabaseUpgradeSummary> UpgradeExistingDatabaseAsync(
        string connection,
        string provider,
        Action<string>? log = null,
        CancellationToken cancellationToken = default)
    {
        var tenantContext = new TenantContext { BypassQueryFilters = true };
        var builder = new DbContextOptionsBuilder<LanreRenDbContext>();
        DatabaseProvider.Use(builder, connection, provider);

        await using var db = new LanreRenDbContext(builder.Options, tenantContext);

        log?.Invoke("فحص مخطط قاعدة البيانات...");
        // The first preview is taken before the schema step, so its PendingCount shows what this
        // update had to apply. The second shows what is still left.
        var before = await SchemaUpgrader.PreviewAsync(db, cancellationToken);
        log?.Invoke($"عناصر مطلوبة: {before.PendingCount}");

        log?.Invoke("ترقية هيكل قاعدة البيانات دون حذف البيانات...");
        await SchemaBootstrapper.EnsureCurrentSchemaAsync(db, cancellationToken);

        var after = await SchemaUpgrader.PreviewAsync(db, cancellationToken);
        log?.Invoke($"اكتملت ترقية قاعدة البيانات — المتبقي: {after.PendingCount}");
        return new DatabaseUpgradeSummary(
            after.ProgramSchema,
            before.PendingCount,
            after.PendingCount,
            after.LastRun?.AppliedAt);
    }

    private static async Task SyncProvisionedAdminAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest company,
        Action<string>? log,
        CancellationToken cancellationToken)
    {
        // The match is exact on the trimmed tenant code. A missing tenant is logged and skipped
        // without an error.
        var tenant = await db.Tenants.FirstOrDefaultAsync(t => t.Code == company.TenantCode.Trim(), cancellationToken);
        if (tenant is null)
        {
            log?.Invoke($"تعذر العثور على المستأجر {company.TenantCode} — لم يُحدَّث المدير.");
            return;
        }

        // Global query filters are skipped, and the earliest-created user of the tenant is taken
        // to be the admin.
        var admin = await db.Users.IgnoreQueryFilters()
            .Where(u => u.TenantId == tenant.Id)
            .OrderBy(u => u.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        if (admin is null)
        {
            log?.Invoke("لا يوجد مستخدم إداري — تخطي التحديث.");
            return;
        }

        admin.Email = company.AdminEmail.Trim();
        admin.DisplayName = company.AdminDisplayName.Trim();
        // The supplied password is rehashed on every sync, so re-running setup resets the admin's
        // password and also re-activates the account.
        admin.PasswordHash = PasswordHasher.Hash(company.AdminPassword);
        admin.IsActive = true;

        await db.SaveChangesAsync(cancellationToken);
        log?.Invoke($"تم تحديث المدير: {admin.Email} (المستأجر {tenant.Code}).");
    }

    private static void BindSqlAnywhere(string installDirectory)
    {
        // If IsBinDirectory rejects the install's runtime folder, ExtraBinDirectory keeps whatever
        // value it already had.
        var extra = Path.Combine(installDirectory, "runtime\\sqlanywhere");
        if (SqlAnywhereRules.IsBinDirectory(extra))
            SqlAnywhereRules.ExtraBinDirectory = extra;
    }
}
