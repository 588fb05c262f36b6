/*
 * Seeds a year of monthly demo cycle rows for each isolated activity into that activity's
 * act_*_cycle table using raw SQL, with quoting that depends on whether SQLite is in use.
 * EnsureAsync covers every registry entry for one company, and EnsureForActivityAsync covers a
 * single code. Both first bootstrap the schema and then call SeedEntryYearAsync, which clears or
 * checks earlier prefixed rows, writes a config row and inserts the months. Seeded rows are
 * recognised only by CycleKeyPrefix, so the marker check and the delete share one LIKE pattern.
 * EnsureAllDemoTenantCompaniesAsync instead runs DatabaseSeeder for each demo-tenant company with
 * this pack skipped.
 */
using System.Text.Json;
using LanreRen.Core.Activity;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// 12 شهراً ديمو تشغيلي لكل نشاط معزول — فصل تام عن النشاطات المالية المركزية.
/// </summary>
public static class ActivityFleetIsolatedYearDemoPack
{
    /// <summary>
    /// The prefix is the only marker for seeded rows. HasMarkerAsync and ClearActivityCyclesAsync
    /// match on this value plus "%", so changing it leaves rows seeded earlier unmatched.
    /// </summary>
    public const string CycleKeyPrefix = "YD-ISO-";
    public const int Months = 12;

    /// <summary>
    /// These are result shapes for SqlQueryRaw. The SQL aliases CycleKey and CompanyId must equal
    /// these property names for the columns to map.
    /// </summary>
    private sealed record CycleKeyProbe(string CycleKey);
    private sealed record CompanyProbe(string CompanyId);

    public static async Task<object> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        bool force,
        CancellationToken ct,
        Action<int, string>? reportProgress = null)
    {
        // This returns ok = true with a message rather than failing, so callers see an unsupported
        // database as a skip.
        if (!ActivityIsolatedSchemaBootstrap.SupportsIsolatedPersistence(db))
            return new { ok = true, message = "isolated_persistence_unavailable", detail = "قاعدة البيانات لا تدعم جداول act_*_cycle — تخطي ديمو الأسطول المعزول." };

        // The act_* tables must exist before the marker query, the delete or the inserts run
        // against them.
        await ActivityIsolatedSchemaBootstrap.EnsureAsync(db, ct);

        var companyId = request.CompanyId.ToString();
        var entries = ActivityPerCodeIsolationRegistry.Entries;
        var totalCycles = 0;
        var activitiesSeeded = 0;
        var sqlite = ActivityIsolatedSchemaBootstrap.UsesSqliteSyntax(db);
        var idx = 0;

        foreach (var entry in entries)
        {
            idx++;
            // Progress is reported on every 25th entry and scaled into 15–95. For example, with
            // 100 entries, at idx 50 the value is 15 + 50*80/100 = 55.
            if (idx % 25 == 0)
                reportProgress?.Invoke(Math.Clamp(15 + idx * 80 / Math.Max(entries.Count, 1), 15, 95), $"ديمو معزول — {entry.Code} ({idx}/{entries.Count})");

            var seeded = await SeedEntryYearAsync(db, entry, companyId, now, force, sqlite, ct);
            // An entry skipped because its marker already exists returns 0, so activitiesSeeded
            // counts only activities written in this call.
            if (seeded > 0)
            {
                activitiesSeeded++;
                totalCycles += seeded;
            }
        }

        reportProgress?.Invoke(98, "اكتمل ديمو سنة الأسطول المعزول.");

        return new
        {
            companyId = request.CompanyId,
            activitiesSeeded,
            totalCycles,
            months = Months,
            cycleKeyPrefix = CycleKeyPrefix,
            message = activitiesSeeded > 0
                ? $"تم تحميل {Months} شهراً لـ {activitiesSeeded} نشاط معزول (جداول act_*_cycle)."
                : "ديمو الأسطول المعزول موجود مسبقاً.",
        };
    }

    /// <summary>Seeds a single isolated activity (e.g. runtime launch for empty tenant).</summary>
    public static async Task<object> EnsureForActivityAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        string activityCode,
        DateTimeOffset now,
        bool force,
        CancellationToken ct)
    {
        if (!ActivityIsolatedSchemaBootstrap.SupportsIsolatedPersistence(db))
            return new { ok = true, message = "isolated_persistence_unavailable" };

        await ActivityIsolatedSchemaBootstrap.EnsureAsync(db, ct);
        var companyId = request.CompanyId.ToString();
        // The code is trimmed before lookup. An unknown code returns ok = true with a message
        // instead of throwing.
        if (!ActivityPerCodeIsolationRegistry.TryGet(activityCode.Trim(), out var entry))
            return new { ok = true, activityCode, message = "not_in_isolation_registry" };

        var sqlite = ActivityIsolatedSchemaBootstrap.UsesSqliteSyntax(db);
        var seeded = await SeedEntryYearAsync(db, entry, companyId, now, force, sqlite, ct);
        return new
        {
            ok = true,
            companyId = request.CompanyId,
            activityCode = entry.Code,
            cyclesCreated = seeded,
            months = Months,
            cycleKeyPrefix = CycleKeyPrefix,
            message = seeded > 0 ? $"تم تحميل {Months} شهر ديمو لـ {entry.Code}." : "موجود مسبقاً.",
        };
    }

    private static async Task<int> SeedEntryYearAsync(
        LanreRenDbContext db,
        ActivityPerCodeIsolationRegistry.Entry entry,
        string companyId,
        DateTimeOffset now,
        bool force,
        bool sqlite,
        CancellationToken ct)
    {
        // With force, only this company's prefixed rows for this activity are deleted. Without
        // force, a single existing prefixed row skips the whole year, even if some months are
        // absent.
        if (force)
            await ClearActivityCyclesAsync(db, entry, companyId, sqlite, ct);
        else if (await HasMarkerAsync(db, entry, companyId, sqlite, ct))
            return 0;

        // The config row is written before any cycle, including on forced reseeds.
        await EnsureConfigAsync(db, entry, companyId, now, sqlite, ct);

        // The window is the current UTC month plus the 11 before it, each anchored at noon on the
        // 1st. If now falls in month M, the first cycle is M minus 11 and the last is M.
        var yearStart = new DateTimeOffset(now.Year, now.Month, 1, 12, 0, 0, TimeSpan.Zero).AddMonths(-(Months - 1));
        var totalCycles = 0;

        for (var month = 0; month < Months; month++)
        {
            var cycleStart = yearStart.AddMonths(month);
            // Each key is the prefix followed by the cycle's year and month, so keys are unique
            // per month within an activity and company.
            var cycleKey = $"{CycleKeyPrefix}{cycleStart:yyyy-MM}";
            // Months 0, 3, 6 and 9 are Closed. The other even months 2, 4, 8 and 10 are Posted,
            // and the odd months 1, 5, 7 and 11 are Approved, giving four of each.
            var state = month % 3 == 0 ? "Closed" : month % 2 == 0 ? "Posted" : "Approved";

            var payload = JsonSerializer.Serialize(new
            {
                isDemoKpi = true,
                yearDemoPack = true,
                activityCode = entry.Code,
                cycleKey,
                periodMonth = cycleStart.Month,
                periodYear = cycleStart.Year,
                notes = $"ديمو تشغيل {cycleStart:yyyy-MM}",
                notesEn = $"Operational demo {cycleStart:yyyy-MM}",
            });

            // The creation time is set to day 16 of the cycle month, stored as a round-trip ("O")
            // string.
            var createdAt = cycleStart.AddDays(15).ToString("O");
            await InsertCycleAsync(db, entry, companyId, cycleKey, state, payload, createdAt, sqlite, ct);
            totalCycles++;
        }

        return totalCycles;
    }

    /// <summary>Per-activity isolated operational year for all demo tenant companies.</summary>
    public static async Task<object> EnsureAllDemoTenantCompaniesAsync(
        LanreRenDbContext db,
        bool force,
        CancellationToken ct,
        Action<int, string>? reportProgress = null)
    {
        // Companies are ordered by Code so progress messages and results come out in a stable
        // order.
        var companyRows = await db.Companies.AsNoTracking()
            .Where(c => c.TenantId == DatabaseSeeder.DemoTenantId)
            .OrderBy(c => c.Code)
            .Select(c => new { c.Id, c.Code, c.IndustryCode })
            .ToListAsync(ct);

        var results = new List<object>();
        var idx = 0;
        foreach (var c in companyRows)
        {
            idx++;
            // Progress is scaled into 5–92 per company, and the final call reports 100.
            reportProgress?.Invoke(Math.Clamp(5 + idx * 90 / Math.Max(companyRows.Count, 1), 5, 92), $"شركة {c.Code} — بيانات سنة كاملة...");
            // The isolated pack is skipped for each company. Downstream writes are enabled only
            // for the main demo company id.
            var r = await DatabaseSeeder.EnsureSampleDataForCompanyAsync(
                db,
                c.Id,
                force,
                ct,
                skipIsolatedActivityPack: true,
                observer: null,
                downstreamWrites: c.Id == DatabaseSeeder.DemoCompanyId);
            results.Add(new { c.Code, c.IndustryCode, result = r });
        }

        reportProgress?.Invoke(100, "اكتمل ديمو السنة لجميع شركات المستأجر التجريبي.");

        return new
        {
            ok = true,
            tenantId = DatabaseSeeder.DemoTenantId,
            companiesSeeded = companyRows.Count,
            force,
            results,
        };
    }

    private static async Task<bool> HasMarkerAsync(
        LanreRenDbContext db,
        ActivityPerCodeIsolationRegistry.Entry entry,
        string companyId,
        bool sqlite,
        CancellationToken ct)
    {
        var table = QuoteTable(entry.CycleTable, sqlite);
        var sql = sqlite
            ? $"SELECT \"cycle_key\" AS CycleKey FROM {table} WHERE \"company_id\" = {{0}} AND \"activity_code\" = {{1}} AND \"cycle_key\" LIKE {{2}}"
            : $"SELECT cycle_key AS CycleKey FROM {table} WHERE company_id = {{0}} AND activity_code = {{1}} AND cycle_key LIKE {{2}}";

        // The {{n}} escapes become {n} placeholders that EF turns into parameters. The table name
        // is interpolated from the registry because identifiers cannot be parameters.
        var rows = await db.Database.SqlQueryRaw<CycleKeyProbe>(sql, companyId, entry.Code, CycleKeyPrefix + "%")
            .ToListAsync(ct);
        // Any matching row counts as present. Rows are fetched rather than counted, so the check
        // reads every prefixed key.
        return rows.Count > 0;
    }

    private static async Task ClearActivityCyclesAsync(
        LanreRenDbContext db,
        ActivityPerCodeIsolationRegistry.Entry entry,
        string companyId,
        bool sqlite,
        CancellationToken ct)
    {
        var table = QuoteTable(entry.CycleTable, sqlite);
        var sql = sqlite
            ? $"DELETE FROM {table} WHERE \"company_id\" = {{0}} AND \"activity_code\" = {{1}} AND \"cycle_key\" LIKE {{2}}"
            : $"DELETE FROM {table} WHERE company_id = {{0}} AND activity_code = {{1}} AND cycle_key LIKE {{2}}";

        // The delete reuses the same company, activity and prefix filter as the marker query, so
        // it removes exactly what that query would find.
        await db.Database.ExecuteSqlRawAsync(sql, [companyId, entry.Code, CycleKeyPrefix + "%"], ct);
    }

    private static async Task EnsureConfigAsync(
        LanreRenDbContext db,
        ActivityPerCodeIsolationRegistry.Entry entry,
        string companyId,
        DateTimeOffset now,
        bool sqlite,
        CancellationToken ct)
    {
        var configJson = JsonSerializer.Serialize(new { yearDemoPack = true, autoCloseDemo = true, seededAt = now.ToString("O") });
        var updatedAt = now.ToString("O");
        var table = QuoteTable(entry.ConfigTable, sqlite);

        // On SQLite, INSERT OR REPLACE overwrites the config on every run and refreshes seededAt.
        // Other providers only insert when no row exists, so an existing config is left unchanged.
        if (sqlite)
        {
            var upsertSql = $"INSERT OR REPLACE INTO {table} (\"company_id\", \"activity_code\", \"config_json\", \"updated_at\") VALUES ({{0}}, {{1}}, {{2}}, {{3}})";
            await db.Database.ExecuteSqlRawAsync(upsertSql, [companyId, entry.Code, configJson, updatedAt], ct);
            return;
        }

        // This checks whether a config row exists for this company and activity before the plain
        // insert.
        var checkSql = $"SELECT {(sqlite ? "\"company_id\"" : "company_id")} AS CompanyId FROM {table} WHERE {(sqlite ? "\"company_id\"" : "company_id")} = {{0}} AND {(sqlite ? "\"activity_code\"" : "activity_code")} = {{1}}";
        var existing = await db.Database.SqlQueryRaw<CompanyProbe>(checkSql, companyId, entry.Code)
            .ToListAsync(ct);
        if (existing.Count > 0)
            return;

        var insertSql = $"INSERT INTO {table} (company_id, activity_code, config_json, updated_at) VALUES ({{0}}, {{1}}, {{2}}, {{3}})";
        await db.Database.ExecuteSqlRawAsync(insertSql, [companyId, entry.Code, configJson, updatedAt], ct);
    }

    private static async Task InsertCycleAsync(
        LanreRenDbContext db,
        ActivityPerCodeIsolationRegistry.Entry entry,
        string companyId,
        string cycleKey,
        string state,
        string payloadJson,
        string createdAt,
        bool sqlite,
        CancellationToken ct)
    {
        // The id is a new GUID in "N" format, 32 hex digits without hyphens.
        var id = Guid.NewGuid().ToString("N");
        var table = QuoteTable(entry.CycleTable, sqlite);

        var columns = sqlite
            ? "\"id\", \"company_id\", \"activity_code\", \"cycle_key\", \"state\", \"payload_json\", \"created_at\""
            : "id, company_id, activity_code, cycle_key, state, payload_json, created_at";
        var sql = $"INSERT INTO {table} ({columns}) VALUES ({{0}}, {{1}}, {{2}}, {{3}}, {{4}}, {{5}}, {{6}})";

        // The values are passed in the same order as the column list, so the columns and
        // placeholders must stay aligned.
        await db.Database.ExecuteSqlRawAsync(sql, [id, companyId, entry.Code, cycleKey, state, payloadJson, createdAt], ct);
    }

    /// <summary>
    /// Only SQLite gets double-quoted identifiers. Other providers use the registry table name as
    /// written.
    /// </summary>
    private static string QuoteTable(string table, bool sqlite) =>
        sqlite ? $"\"{table}\"" : table;
}
