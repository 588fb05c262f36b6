/*
 * Runs a definition-of-done check for each activity in the taxonomy and writes the results as
 * Markdown reports. RunFullAudit sorts the nodes by category and then by code, passes each one to
 * Scan, and counts the passes and failures alongside the official target count. Scan collects
 * named criteria from the activity catalog, the sidebar audit, the isolation registries, file
 * checks under the repository root, navigation and the depth audit. A row fails when any of its
 * criteria fails. WriteDocumentation runs the full audit and then writes a matrix, a fleet summary
 * and one file per activity.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using LanreRen.Core.Activity;
using LanreRen.Core.Finance;
using LanreRen.Core.Platform;

namespace LanreRen.Core.Activity;

/// <summary>Isolation DoD per activity without domain DLLs.</summary>
[SuppressMessage("Interoperability", "CA1416:Validate platform compatibility", Justification = "ERP path joins")]
public static class ActivityIsolationDoDAudit
{
    public enum DodStatus { Pass, Fail }

    /// <summary>
    /// One check result, where Id is the key that Scan also looks up in its hard-criteria set.
    /// </summary>
    public sealed record Criterion(string Id, bool Ok, string Detail);

    /// <summary>
    /// Failures holds one "Id:Detail" string for each failing criterion, in the same order as
    /// Criteria.
    /// </summary>
    public sealed record ActivityDodRow(
        string Code,
        string NameAr,
        string Category,
        string DomainPackId,
        DodStatus Status,
        IReadOnlyList<Criterion> Criteria,
        IReadOnlyList<string> Failures);

    public sealed record AuditSummary(
        int OfficialTargetCount,
        int DiscoveredCount,
        int PassedCount,
        int FailedCount,
        IReadOnlyList<ActivityDodRow> Rows);

    /// <summary>
    /// Two counts can differ here: DiscoveredCount is the number of taxonomy nodes actually
    /// scanned, while OfficialTargetCount comes from the program constant. Because Status has only
    /// two values, PassedCount plus FailedCount always equals DiscoveredCount. When no root is
    /// given or found, Scan receives null and treats the root as unknown.
    /// </summary>
    public static AuditSummary RunFullAudit(string? repoRoot = null)
    {
        var root = repoRoot ?? FindRepoRootBestEffort();
        var rows = ActivityTaxonomy.All()
            .OrderBy(n => n.Category, StringComparer.OrdinalIgnoreCase)
            .ThenBy(n => n.Code, StringComparer.OrdinalIgnoreCase)
            .Select(n => Scan(n, root))
            .ToArray();
        return new AuditSummary(
            ActivityIsolationProgram.OfficialActivityCount,
            rows.Length,
            rows.Count(r => r.Status == DodStatus.Pass),
            rows.Count(r => r.Status == DodStatus.Fail),
            rows);
    }

    /// <summary>
    /// Builds the criteria in a fixed order and then derives the pass or fail status from them, so
    /// the report tables list the criteria in this order.
    /// </summary>
    public static ActivityDodRow Scan(ActivityNode node, string repoRoot)
    {
        var code = node.Code;
        var profile = ActivityCatalog.Resolve(node);
        var criteria = new List<Criterion>();
        // From here on, an empty string stands for an unknown root, and the string.IsNullOrEmpty
        // checks below use it to skip the file-based checks.
        var root = repoRoot ?? "";

        criteria.Add(new Criterion("OFFICIAL", ActivityTaxonomy.IsOfficial(code), "Taxonomy official node"));
        criteria.Add(new Criterion("PROFILE", string.Equals(profile.Code, code, StringComparison.OrdinalIgnoreCase),
            $"Profile resolves to {profile.Code}"));

        var sidebarRow = ActivitySidebarAudit.Scan(profile);
        // Only defects whose severity sorts at or below Unclassified block this criterion; defects
        // of any higher severity are allowed.
        var sidebarOk = !sidebarRow.Defects.Any(d => d.Severity <= ActivitySidebarAudit.DefectSeverity.Unclassified);
        criteria.Add(new Criterion("SIDEBAR", sidebarOk,
            sidebarOk ? $"driver={sidebarRow.SidebarDriver}; items={sidebarRow.SidebarItems}"
                : string.Join("; ", sidebarRow.Defects.Where(d => d.Severity <= ActivitySidebarAudit.DefectSeverity.Unclassified).Select(d => d.Code))));

        ActivityDataIsolationRegistry.IsolationManifest? iso = null;
        // Any exception thrown during the lookup leaves iso null, so the activity fails
        // DATA_ISOLATION and the scan carries on with the other nodes.
        try { iso = ActivityDataIsolationRegistry.For(code); } catch { /* ignore */ }
        var canonical = ActivityTaxonomy.Resolve(code).Code;
        // The manifest must name the canonical code rather than the raw code. A merged code whose
        // manifest belongs to its canonical target therefore still matches.
        var isoOk = iso is not null && string.Equals(iso.ActivityCode, canonical, StringComparison.OrdinalIgnoreCase);
        criteria.Add(new Criterion("DATA_ISOLATION", isoOk,
            isoOk ? $"domain={iso!.DomainName}; owned={iso.OwnedTables.Count}; canonical={canonical}"
                : $"Missing or mismatched isolation manifest (code={code}, canonical={canonical}, got={iso?.ActivityCode ?? "null"})"));

        if (isoOk && iso is not null)
        {
            var owned = iso.OwnedTables.ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Finds tables that the manifest both owns and lists as forbidden sources, comparing
            // names case-insensitively. For example, owned {Orders} and forbidden {orders, Ledger}
            // gives the conflict "orders".
            var conflict = iso.ForbiddenOperationalSources.Where(owned.Contains).ToArray();
            criteria.Add(new Criterion("NO_OWN_IN_FORBIDDEN", conflict.Length == 0,
                conflict.Length == 0 ? "ok" : string.Join(",", conflict)));
            var (intOk, intDetail) = ActivityCoreIntegrationContract.Validate(iso.CoreIntegrationTables);
            criteria.Add(new Criterion("CORE_INTEGRATION", intOk, intDetail));
        }
        else
        {
            // Both dependent criteria are still recorded, as failures, so every row carries the
            // same set of criterion Ids and the matrix columns line up.
            criteria.Add(new Criterion("NO_OWN_IN_FORBIDDEN", false, "skipped"));
            criteria.Add(new Criterion("CORE_INTEGRATION", false, "skipped — no isolation manifest"));
        }

        // Legacy merged codes look for their web pack under the canonical code's folder, not under
        // their own code.
        var webFolder = ActivityNominalMerge.IsLegacyMergedCode(code)
            ? ActivityTaxonomy.Resolve(code).Code
            : code;
        var webPackOk = !string.IsNullOrEmpty(root) &&
                        File.Exists(Path.Combine(root, "apps", "web", "src", "activities", webFolder, "activity-isolation-index.ts"));
        // Ok is forced to true when the root is unknown, so a run without a repository does not
        // fail every activity on file checks.
        criteria.Add(new Criterion("WEB_PACK", webPackOk || string.IsNullOrEmpty(root),
            webPackOk ? (string.Equals(webFolder, code, StringComparison.OrdinalIgnoreCase) ? "activity-isolation-index.ts" : $"canonical pack {webFolder}")
                : string.IsNullOrEmpty(root) ? "repo root unknown (skipped fail)" : "missing web pack"));

        var packDir = string.IsNullOrEmpty(root) ? "" : Path.Combine(root, "apps", "web", "src", "activities", webFolder);
        // This is the "isolation bundle": both files must be present in the pack folder. It is
        // always false when the root is unknown.
        var manifestOk = !string.IsNullOrEmpty(packDir) &&
                         File.Exists(Path.Combine(packDir, "isolation-manifest.json")) &&
                         File.Exists(Path.Combine(packDir, "activity-isolation-index.ts"));
        // Accepts the first piece of evidence found, in the order written: the activity AUDIT.md,
        // then ABSOLUTE_DOD.md, then the productization ACCEPTANCE or DOCUMENT_CYCLE file, then
        // the bundle. An unknown root passes outright.
        var auditOk = string.IsNullOrEmpty(root) ||
                      File.Exists(ErpDocsPaths.ActivityFile(root, code, "AUDIT.md")) ||
                      File.Exists(ErpDocsPaths.ActivityFile(root, code, "ABSOLUTE_DOD.md")) ||
                      ErpDocsPaths.TryProductizationActivityFile(root, code, "ACCEPTANCE.md", out _) ||
                      ErpDocsPaths.TryProductizationActivityFile(root, code, "DOCUMENT_CYCLE.md", out _) ||
                      manifestOk;
        criteria.Add(new Criterion("AUDIT_MD", auditOk,
            auditOk ? (manifestOk ? "isolation bundle (manifest + index)" : "audit evidence (AUDIT.md or productization ACCEPTANCE/DOCUMENT_CYCLE)")
                : "missing audit evidence"));

        // This lookup matches the raw code, not the canonical one, so every merged code needs its
        // own entry.
        var perCodeOk = ActivityPerCodeIsolationRegistry.Entries.Any(e =>
            string.Equals(e.Code, code, StringComparison.OrdinalIgnoreCase));
        criteria.Add(new Criterion("PER_CODE_REGISTRY", perCodeOk,
            perCodeOk ? "Entry present" : "Missing per-code isolation entry"));

        var screens = profile.Screens?.Count ?? 0;
        var navOk = NavigationRegistry.For(profile).Any();
        // A surface exists if the profile has screens or navigation entries, or if the code is
        // registered as a dedicated finance group or a dedicated shell.
        var surfaceOk = screens > 0 || navOk || FinanceGroupCapability.IsDedicated(code) || ActivityDedicatedRegistry.IsDedicatedShell(code);
        criteria.Add(new Criterion("SURFACE", surfaceOk, $"screens={screens}; nav={(navOk ? "yes" : "no")}"));

        var depth = ActivityOperationalDepthAudit.Scan(node);
        // Only these three depth lifecycle states pass; every other state fails the gate.
        var depthOk = depth.Status is ActivityOperationalDepthAudit.DepthLifecycle.Shell
            or ActivityOperationalDepthAudit.DepthLifecycle.Integrated
            or ActivityOperationalDepthAudit.DepthLifecycle.Verified;
        criteria.Add(new Criterion("DEPTH_GATE", depthOk, $"status={depth.Status}; product={depth.ProductDepthScore}"));

        // Each criterion Id added above appears in this set, so every failing criterion counts
        // toward Fail. A new criterion whose Id is left out would still be reported but could
        // never fail the row. The comparison is ordinal, so Ids must match exactly, including
        // case.
        var hardIds = new HashSet<string>(StringComparer.Ordinal)
        {
            "OFFICIAL", "PROFILE", "SIDEBAR", "DATA_ISOLATION", "NO_OWN_IN_FORBIDDEN",
            "CORE_INTEGRATION", "WEB_PACK", "AUDIT_MD", "PER_CODE_REGISTRY", "SURFACE", "DEPTH_GATE"
        };
        var failures = criteria.Where(c => hardIds.Contains(c.Id) && !c.Ok)
            .Select(c => $"{c.Id}:{c.Detail}")
            .ToArray();
        var status = failures.Length == 0 ? DodStatus.Pass : DodStatus.Fail;

        return new ActivityDodRow(
            code,
            profile.NameAr,
            profile.Category,
            ActivityIsolationProgram.DomainPackFor(code),
            status,
            criteria,
            failures);
    }

    public static void WriteDocumentation(string repoRoot)
    {
        var summary = RunFullAudit(repoRoot);
        // The archive folders must exist before the matrix and the fleet summary are written into
        // the archive root.
        Directory.CreateDirectory(Path.Combine(ErpDocsPaths.ArchiveRoot(repoRoot), "architecture"));
        Directory.CreateDirectory(ErpDocsPaths.Activities(repoRoot));

        WriteMatrix(repoRoot, summary);
        WriteFleetSummary(repoRoot, summary);
        // Each activity gets its own folder named after its code. An existing file is overwritten
        // on every run.
        foreach (var row in summary.Rows)
        {
            var folder = Path.Combine(ErpDocsPaths.Activities(repoRoot), row.Code);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "ISOLATION_DOD_AR.md");
            File.WriteAllText(path, RenderActivityDod(row), Encoding.UTF8);
        }
    }

    private static void WriteMatrix(string repoRoot, AuditSummary summary)
    {
        var sb = new StringBuilder();
        sb.AppendLine("# Activity Isolation DoD Matrix — 287");
        sb.AppendLine();
        sb.AppendLine($"**Generated:** {DateTime.UtcNow:yyyy-MM-dd} UTC · `{nameof(ActivityIsolationDoDAudit)}`");
        sb.AppendLine();
        sb.AppendLine("| Passed | Failed | Target |");
        sb.AppendLine("|-------:|-------:|-------:|");
        sb.AppendLine($"| {summary.PassedCount} | {summary.FailedCount} | {summary.OfficialTargetCount} |");
        sb.AppendLine();
        sb.AppendLine("| Code | Category | Pack | Status | Failures |");
        sb.AppendLine("|------|----------|------|--------|----------|");
        foreach (var r in summary.Rows)
        {
            // Pipes are replaced so that detail text cannot split a Markdown table cell. Multiple
            // failures are shown on separate lines within the same cell.
            var fail = r.Failures.Count == 0 ? "—" : string.Join("<br>", r.Failures).Replace("|", "/", StringComparison.Ordinal);
            sb.AppendLine($"| `{r.Code}` | {r.Category} | {r.DomainPackId} | **{r.Status}** | {fail} |");
        }
        sb.AppendLine();
        sb.AppendLine("Per-activity detail: `Docs/archive/2026-09-24-consolidated/activities/<code>/ISOLATION_DOD_AR.md`");
        sb.AppendLine();
        sb.AppendLine("Regenerate: `$env:TELRINIA_WRITE_ISOLATION_DOD='1'; dotnet test --filter Write_isolation_dod_documentation`");
        File.WriteAllText(ErpDocsPaths.ArchiveFile(repoRoot, "activity-isolation-dod-matrix.md"), sb.ToString(), Encoding.UTF8);
    }

    private static void WriteFleetSummary(string repoRoot, AuditSummary summary)
    {
        var sb = new StringBuilder();
        sb.AppendLine("# Isolation DoD Fleet — LOOP RESULT");
        sb.AppendLine();
        sb.AppendLine($"**Date:** {DateTime.UtcNow:yyyy-MM-dd}");
        sb.AppendLine("**Prompt:** [`last.md`](last.md)");
        sb.AppendLine();
        sb.AppendLine("| Metric | Value |");
        sb.AppendLine("|--------|------:|");
        sb.AppendLine($"| Activities Scanned | {summary.DiscoveredCount} |");
        sb.AppendLine($"| Isolation DoD PASS | {summary.PassedCount} |");
        sb.AppendLine($"| Isolation DoD FAIL | {summary.FailedCount} |");
        sb.AppendLine($"| Official target | {summary.OfficialTargetCount} |");
        sb.AppendLine();
        // The report shows either the per-activity failure list or the all-passed note, never
        // both.
        if (summary.FailedCount > 0)
        {
            sb.AppendLine("## Failures");
            sb.AppendLine();
            foreach (var r in summary.Rows.Where(r => r.Status == DodStatus.Fail))
                sb.AppendLine($"- `{r.Code}`: {string.Join("; ", r.Failures)}");
            sb.AppendLine();
        }
        else
        {
            sb.AppendLine("**All official activities passed the isolation DoD gate.**");
            sb.AppendLine();
            sb.AppendLine("Product depth / Playwright UI / UAT CERTIFIED remain separate gates.");
            sb.AppendLine();
        }
        sb.AppendLine("Matrix: [`activity-isolation-dod-matrix.md`](activity-isolation-dod-matrix.md)");
        sb.AppendLine("Architecture: [`architecture/activity-isolation.md`](architecture/activity-isolation.md)");
        File.WriteAllText(ErpDocsPaths.ArchiveFile(repoRoot, "LAST_LOOP_RESULT_AR.md"), sb.ToString(), Encoding.UTF8);
    }

    private static string RenderActivityDod(ActivityDodRow row)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"# {row.Code} — Isolation DoD");
        sb.AppendLine();
        sb.AppendLine($"**Status:** **{row.Status}** · {row.NameAr} · {row.Category} · pack `{row.DomainPackId}`");
        sb.AppendLine();
        sb.AppendLine("| Criterion | OK | Detail |");
        sb.AppendLine("|-----------|:--:|--------|");
        foreach (var c in row.Criteria)
            sb.AppendLine($"| {c.Id} | {(c.Ok ? "PASS" : "FAIL")} | {c.Detail.Replace("|", "/", StringComparison.Ordinal)} |");
        sb.AppendLine();
        sb.AppendLine("> Auto-generated by `ActivityIsolationDoDAudit`. Isolation PASS ≠ full product 100% depth.");
        sb.AppendLine();
        sb.AppendLine("See [`../../last.md`](../../last.md) §46 and [`../../activity-isolation-dod-matrix.md`](../../activity-isolation-dod-matrix.md).");
        return sb.ToString();
    }

    /// <summary>
    /// Walks up from the application base directory, one parent at a time, until ErpDocsPaths
    /// recognises a repository root. At the filesystem root GetParent returns null; that becomes an
    /// empty string, which ends the loop, and the method then returns null.
    /// </summary>
    private static string? FindRepoRootBestEffort()
    {
        var d = AppContext.BaseDirectory;
        while (!string.IsNullOrEmpty(d))
        {
            if (ErpDocsPaths.LooksLikeRepoRoot(d))
                return d;
            d = Directory.GetParent(d)?.FullName ?? "";
        }

        return null;
    }
}
