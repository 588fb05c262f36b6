/*
 * Reads and writes entitlement rows whose PackageId starts with "activity-plugin." for a single
 * company. InstalledCodesAsync returns plugin codes whose row passes
 * PackageEntitlementRules.IsInstalled, parses back to a code and names a currently discovered
 * independent plugin. EnsureAllInstalledAsync creates a row for each discovered plugin with a
 * web/module.js file. It applies an install when the row is not installed or its version differs
 * from the plugin's, then saves only if tracking shows changes.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Packages;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Services;

// حقوق التفعيل لقنوات التطبيقات المستقلة — لتوحيد استعلام «هل القناة مفعّلة» بين الكتالوج
// ومحتوى الشركة؛ `PackageEntitlementRules` هو المصدر الواحد للقاعدة نفسها.
public static class ActivityPluginEntitlementStore
{
    public static async Task<HashSet<string>> InstalledCodesAsync(
        LanreRenDbContext db, Guid? companyId, CancellationToken ct = default)
    {
        // The set compares ignoring case, so callers' Contains checks are case-insensitive too.
        var codes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (companyId is null)
        {
            // A null company yields an empty set without querying.
            return codes;
        }

        var prefix = "activity-plugin.";
        var rows = await db.PackageEntitlements.AsNoTracking()
            .Where(e => e.CompanyId == companyId && e.PackageId.StartsWith(prefix))
            .ToListAsync(ct);

        // Rows for codes that are no longer discovered are left out of the result rather than
        // reported.
        var known = ActivityPluginEntitlements.DiscoverIndependentCodes();
        foreach (var row in rows)
        {
            if (PackageEntitlementRules.IsInstalled(row)
                && ActivityPluginRuntime.TryParsePackageId(row.PackageId, out var code) && known.Contains(code))
            {
                codes.Add(code);
            }
        }

        return codes;
    }

    // تضمن وجود صف حقوق مثبّت لكل قناة مكتشفة بالإصدار الحالي.
    public static async Task<int> EnsureAllInstalledAsync(
        LanreRenDbContext db, Guid tenantId, Guid companyId, DateTimeOffset now, Guid? userId = null, CancellationToken ct = default)
    {
        var discovered = ActivityPluginRuntime.Discover()
            .Where(p => File.Exists(Path.Combine(p.PluginRoot, "web", "module.js"))) // محرك فقط — لا حقوق
            .ToList();
        // When no plugin qualifies, the method returns 0 without querying or saving.
        if (discovered.Count == 0)
        {
            return 0;
        }

        var prefix = "activity-plugin.";
        var existing = (await db.PackageEntitlements
            .Where(e => e.CompanyId == companyId && e.PackageId.StartsWith(prefix))
            .ToListAsync(ct))
            .ToDictionary(e => e.PackageId, StringComparer.OrdinalIgnoreCase);

        var touched = 0;
        foreach (var plugin in discovered)
        {
            var packageId = ActivityPluginRuntime.PackageId(plugin.Code);
            if (!existing.TryGetValue(packageId, out var row))
            {
                row = new PackageEntitlement { Id = Guid.NewGuid(), TenantId = tenantId, CompanyId = companyId, PackageId = packageId };
                db.PackageEntitlements.Add(row);
                // Registering the new row in the dictionary lets a later plugin with the same
                // package id reuse it instead of adding a second row.
                existing[packageId] = row;
                touched++;
            }

            // A newly created row that fails IsInstalled is counted both here and above, so
            // touched counts steps rather than distinct rows.
            if (!PackageEntitlementRules.IsInstalled(row) || !string.Equals(row.Version, plugin.Version, StringComparison.OrdinalIgnoreCase))
            {
                var pkg = new PackageManifest
                {
                    Id = packageId,
                    DisplayName = plugin.NameEn,
                    Kind = "activity-plugin",
                    Version = plugin.Version,
                    IndustryCode = plugin.Code,
                    Capabilities = new List<string>(),
                };
                PackageEntitlementRules.ApplyInstall(row, pkg, now, userId);
                touched++;
            }
        }

        // The save is skipped when nothing was added or modified.
        if (db.ChangeTracker.HasChanges())
        {
            await db.SaveChangesAsync(ct);
        }

        return touched;
    }
}
