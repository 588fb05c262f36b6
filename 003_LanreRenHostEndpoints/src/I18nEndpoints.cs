/*
 * Serves tenant-scoped HTTP endpoints for managing interface languages and per-tenant translation
 * overrides, and for returning a composed dictionary for a locale. Handlers take the tenant from
 * TenantContext, load rows through LanreRenDbContext, validate them with I18nRules, and merge
 * stored overrides with the built-in I18nCatalog through I18nComposer. Listing languages first
 * seeds any catalog languages the tenant lacks, so system rows exist before they are shown,
 * patched or protected from deletion. Each write handler calls SaveChangesAsync once at the end,
 * so a validation failure returns before anything from that request is saved.
 */
using System.Linq;
using LanreRen.Core.Localization;
using LanreRen.Infrastructure.Persistence;
using LanreRen.BuildingBlocks;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

public static class I18nEndpoints {
    public static void MapI18n(this WebApplication app) {
        var group = app.MapGroup("/v1/i18n").RequireAuthorization();
        group.MapGet("/languages", async (LanreRenDbContext db, TenantContext tenant, CancellationToken ct) => {
            if (tenant.TenantId is null) return Results.Unauthorized();
            // Seeding runs before the query, so a tenant's first listing already includes the
            // catalog languages.
            await EnsureSystemAsync(db, tenant.TenantId.Value, ct);
            return Results.Ok(await db.I18nLanguages.AsNoTracking()
                .Where(l => l.TenantId == tenant.TenantId)
                .OrderBy(l => l.Code)
                .ToListAsync(ct));
        });
        group.MapPost("/languages", async (I18nLanguageRequest request, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) => {
            if (tenant.TenantId is null) return Results.Unauthorized();
            // New languages are always tenant-owned and non-system; IsSystem is never taken from
            // the request.
            var language = new I18nLanguage {
                Id = Guid.NewGuid(), TenantId = tenant.TenantId.Value, IsSystem = false
            };
            ApplyLanguage(language, request);
            var result = I18nRules.NormalizeLanguage(language);
            if (!result.IsSuccess) return Results.BadRequest(result.Error);
            // The check runs after normalization, so it compares the code in the form
            // NormalizeLanguage leaves it, which is the form that gets stored.
            var duplicate = await db.I18nLanguages.AnyAsync(l => l.TenantId == language.TenantId && l.Code == language.Code, ct);
            if (duplicate) return Results.Conflict(new { message = "Language code already exists." });
            db.I18nLanguages.Add(language);
            await db.SaveChangesAsync(ct);
            return Results.Created($"/v1/i18n/languages/{language.Id}", language);
        });
        group.MapPatch("/languages/{id:guid}", async (Guid id, I18nLanguageRequest request, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) => {
            if (tenant.TenantId is null) return Results.Unauthorized();
            var language = await db.I18nLanguages.FirstOrDefaultAsync(l => l.Id == id, ct);
            // A row owned by another tenant is reported as not found rather than forbidden, so
            // callers cannot tell whether the id exists.
            if (language is null || (tenant.TenantId is Guid tenantId && language.TenantId != tenantId)) return Results.NotFound();
            // ApplyLanguage overwrites every field from the request, so the stored code is
            // captured first in order to restore it afterwards.
            var locked = language.Code;
            ApplyLanguage(language, request);
            if (language.IsSystem) language.Code = locked; // system language codes are fixed
            var result = I18nRules.NormalizeLanguage(language);
            if (!result.IsSuccess) return Results.BadRequest(result.Error);
            await db.SaveChangesAsync(ct);
            return Results.Ok(language);
        });
        group.MapDelete("/languages/{id:guid}", async (Guid id, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) => {
            if (tenant.TenantId is null) return Results.Unauthorized();
            var language = await db.I18nLanguages.FirstOrDefaultAsync(l => l.Id == id, ct);
            if (language is null || (tenant.TenantId is Guid tenantId && language.TenantId != tenantId)) return Results.NotFound();
            if (language.IsSystem) return Results.Conflict(new { message = "System languages cannot be deleted." });
            // Overrides are linked to a language only by its code string, so they are removed in
            // the same SaveChangesAsync as the language; without this they would remain for a
            // locale that no longer exists.
            var overrides = db.I18nEntries.Where(e => e.TenantId == language.TenantId && e.Locale == language.Code);
            db.I18nEntries.RemoveRange(overrides);
            db.I18nLanguages.Remove(language);
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        });

        group.MapGet("/{locale}/entries", async (string locale, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) => {
            // With no tenant both helpers return empty lists, so the response falls back to
            // built-in text alone.
            var extra = await LanguagesAsync(db, tenant.TenantId, ct);
            var overrideEntries = await EntriesAsync(db, tenant.TenantId, locale, ct);
            var language = I18nComposer.Resolve(locale, extra);
            // Any Dictionary value other than "en" uses the Arabic catalog.
            var baseline = language.Dictionary == "en" ? I18nCatalog.English : I18nCatalog.Arabic;
            var byKey = overrideEntries.ToDictionary(e => e.Key, StringComparer.OrdinalIgnoreCase);
            // Keys are merged case-insensitively: baseline keys a and b plus an override stored as
            // B give two rows, a as built-in and b carrying the override value.
            var entries = baseline.Keys
                .Union(byKey.Keys, StringComparer.OrdinalIgnoreCase)
                .OrderBy(k => k)
                .Select(key => {
                    var has = byKey.TryGetValue(key, out var entry);
                    // An override wins over the catalog; a missing catalog value is sent as an
                    // empty string.
                    return new { key, value = has ? entry!.Value : baseline.GetValueOrDefault(key) ?? "", source = has ? "override" : "built-in" };
                });
            return Results.Ok(new { language, entries });
        });
        group.MapPut("/{locale}/entries", async (string locale, I18nEntriesRequest request, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) => {
            if (tenant.TenantId is null) return Results.Unauthorized();
            // A null Entries list counts as empty, so nothing is saved and zero updates are
            // reported.
            foreach (var item in request.Entries ?? []) {
                var key = (item.Key ?? string.Empty).Trim(); // the key as I18nRules.NormalizeEntry stores it
                var existing = await db.I18nEntries.FirstOrDefaultAsync(e => e.TenantId == tenant.TenantId && e.Locale == locale && e.Key == key, ct);
                // A blank value means delete: any stored override is removed, and the key reverts
                // to its built-in text.
                if (string.IsNullOrWhiteSpace(item.Value)) {
                    if (existing is not null) db.I18nEntries.Remove(existing);
                    continue;
                }
                var entry = existing ?? new I18nEntry {
                    Id = Guid.NewGuid(), TenantId = tenant.TenantId.Value, Locale = locale, Key = item.Key
                };
                // Only new entries need Add; an existing one is already tracked from the query
                // above, so setting Value is enough to update it.
                if (existing is null) db.I18nEntries.Add(entry);
                entry.Value = item.Value;
                var result = I18nRules.NormalizeEntry(entry);
                // Returning here skips SaveChangesAsync, so no item from this batch is saved by
                // this request.
                if (!result.IsSuccess) return Results.BadRequest(result.Error);
            }
            await db.SaveChangesAsync(ct);
            // Counts every submitted item, including removals and blanks that changed nothing.
            return Results.Ok(new { updated = (request.Entries ?? []).Count });
        });

        // This route is mapped on app rather than on the group, so the group's authorization
        // requirement does not apply to it.
        app.MapGet("/v1/i18n/{locale}", async (string locale, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) => {
            var extra = await LanguagesAsync(db, tenant.TenantId, ct);
            var overrideEntries = await EntriesAsync(db, tenant.TenantId, locale, ct);
            var language = I18nComposer.Resolve(locale, extra);
            var dictionary = I18nComposer.Dictionary(locale, extra, overrideEntries);
            return Results.Ok(new { language, dictionary });
        });
    }

    /// <summary>
    /// Loads the tenant's languages and the locale's overrides as one tuple, the same inputs the
    /// dictionary endpoints pass to I18nComposer.
    /// </summary>
    public static async Task<(IReadOnlyList<I18nLanguage> Languages, IReadOnlyList<I18nEntry> Entries)> PackAsync(
        LanreRenDbContext db, Guid? tenantId, string locale, CancellationToken ct) {
        var languages = await LanguagesAsync(db, tenantId, ct);
        var entries = await EntriesAsync(db, tenantId, locale, ct);
        return (languages, entries);
    }

    /// <summary>
    /// Adds a system row for each catalog language the tenant lacks, matching by code, and saves
    /// only when at least one row was added, so repeat calls just run the existence queries.
    /// </summary>
    private static async Task EnsureSystemAsync(LanreRenDbContext db, Guid tenantId, CancellationToken ct) {
        var missing = false;
        foreach (var language in I18nCatalog.Languages) {
            var exists = await db.I18nLanguages.AnyAsync(l => l.TenantId == tenantId && l.Code == language.Code, ct);
            if (exists) continue;
            db.I18nLanguages.Add(new I18nLanguage {
                Id = Guid.NewGuid(), TenantId = tenantId, Code = language.Code, Dictionary = language.Dictionary,
                Name = language.Name, NativeName = language.NativeName, Direction = language.Direction,
                IsSystem = true, Status = "Active"
            });
            missing = true;
        }
        if (missing) await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// A null tenant yields an empty list without querying; rows are read untracked because callers
    /// only read them.
    /// </summary>
    private static async Task<List<I18nLanguage>> LanguagesAsync(LanreRenDbContext db, Guid? tenantId, CancellationToken ct)
        => tenantId is null
            ? []
            : await db.I18nLanguages.AsNoTracking().Where(l => l.TenantId == tenantId).ToListAsync(ct);

    private static async Task<List<I18nEntry>> EntriesAsync(LanreRenDbContext db, Guid? tenantId, string locale, CancellationToken ct)
        => tenantId is null
            ? []
            : await db.I18nEntries.AsNoTracking().Where(e => e.TenantId == tenantId && e.Locale == locale).ToListAsync(ct);

    /// <summary>
    /// Every editable field is replaced, including Code, so a PATCH acts as a full replacement
    /// rather than a partial update.
    /// </summary>
    private static void ApplyLanguage(I18nLanguage language, I18nLanguageRequest request) {
        language.Code = request.Code;
        language.Name = request.Name;
        language.NativeName = request.NativeName;
        language.Dictionary = request.Dictionary;
        language.Direction = request.Direction;
        language.Status = request.Status;
    }
}

/// <summary>
/// Fields omitted from the JSON keep these defaults, so a partial PATCH resets them, for example
/// Dictionary back to "ar" and Code to empty.
/// </summary>
public sealed class I18nLanguageRequest {
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string NativeName { get; set; } = string.Empty;
    public string Dictionary { get; set; } = "ar";
    public string Direction { get; set; } = "rtl";
    public string Status { get; set; } = "Active";
}

public sealed class I18nEntriesRequest {
    public List<I18nEntryRequest> Entries { get; set; } = [];
}

public sealed class I18nEntryRequest {
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
