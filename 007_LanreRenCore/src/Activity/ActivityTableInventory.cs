/*
 * Classifies a set of table names into a layer report and audits one activity's isolation manifest
 * against those names. Build trims and deduplicates the names and runs each through
 * ActivityTableOwnershipCatalog.Classify. AuditActivity resolves the activity code, loads its
 * manifest and calls Build. It then turns manifest conflicts and gaps into findings whose
 * severities decide the overall status.
 */
namespace LanreRen.Core.Activity;

/// <summary>
/// Sahiplik haritasından türetilmiş tablo envanteri (DbContext ile hizalı).
/// </summary>
public static class ActivityTableInventory
{
    /// <summary>
    /// ByLayer holds counts only for layers that actually occur, and TableCount always equals
    /// Tables.Count.
    /// </summary>
    public sealed record Report(
        int TableCount,
        IReadOnlyDictionary<string, int> ByLayer,
        IReadOnlyList<ActivityTableOwnershipCatalog.Row> Tables);

    public sealed record LeakageFinding(
        string Table,
        string Layer,
        string? OwnerDomain,
        string Reason,
        string Severity);

    public sealed record LeakageAudit(
        string ActivityCode,
        string DomainName,
        IReadOnlyList<LeakageFinding> Findings,
        string Status);

    public static Report Build(IEnumerable<string> tableNames)
    {
        // Blank entries are dropped and names are deduplicated case-insensitively after trimming,
        // so "Hotel_Rooms" and "hotel_rooms " yield a single row.
        var names = tableNames
            .Where(t => !string.IsNullOrWhiteSpace(t))
            .Select(t => t.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(t => t, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var rows = names.Select(ActivityTableOwnershipCatalog.Classify).ToList();
        var byLayer = rows.GroupBy(r => r.Layer).ToDictionary(g => g.Key, g => g.Count());

        return new Report(rows.Count, byLayer, rows);
    }

    public static LeakageAudit AuditActivity(
        string activityCode,
        IEnumerable<string> tableNames)
    {
        // The manifest lookup and the returned ActivityCode both use the resolved taxonomy code,
        // not the raw input string.
        var code = ActivityTaxonomy.Resolve(activityCode).Code;
        var manifest = ActivityDataIsolationRegistry.For(code);
        var inventory = Build(tableNames);
        var findings = new List<LeakageFinding>();

        var owned = new HashSet<string>(manifest.OwnedTables, StringComparer.OrdinalIgnoreCase);

        // Matching is by whole table name, case-insensitive, against the manifest's own owned list
        // rather than the model's tables.
        foreach (var forbidden in manifest.ForbiddenOperationalSources)
        {
            if (owned.Contains(forbidden))
                findings.Add(new LeakageFinding(forbidden, ActivityTableOwnershipCatalog.LayerActivity,
                    manifest.DomainName, "Forbidden source must not appear in owned tables list.", "High"));
        }

        // Example: the manifest owns hotel_rooms and hotel_folios, but the model lists only
        // hotel_rooms, so one Low finding is added for hotel_folios.
        foreach (var ownedTable in owned)
        {
            if (inventory.Tables.All(t => !t.Table.Equals(ownedTable, StringComparison.OrdinalIgnoreCase)))
                findings.Add(new LeakageFinding(ownedTable, ActivityTableOwnershipCatalog.LayerActivity,
                    manifest.DomainName, "Owned table declared in manifest but missing from EF model.", "Low"));
        }

        // Any High finding gives FAIL, only Low findings give PASS_WITH_CONTROLLED_EXCEPTION, and
        // no findings give PASS, so the example above ends in the middle status.
        var status = findings.Any(f => f.Severity == "High") ? "FAIL"
            : findings.Count > 0 ? "PASS_WITH_CONTROLLED_EXCEPTION" : "PASS";

        return new LeakageAudit(code, manifest.DomainName, findings, status);
    }
}
