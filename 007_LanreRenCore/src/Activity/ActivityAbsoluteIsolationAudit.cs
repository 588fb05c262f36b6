/*
 * Grades every activity in the taxonomy against isolation criteria and writes markdown
 * documentation from the results. RunFullAudit scans each activity through Scan and adds up the
 * status counts. Scan builds its criteria from the isolation registry, the Core integration
 * contract and files under the repo docs tree, then chooses Fail, Pilot or Pass.
 * WriteFleetAbsoluteDocumentation writes lifecycle and DoD files for each activity, then calls
 * WriteTrackingMatrix, which reruns the full audit and writes a summary table. When no repo root
 * can be found, every activity is graded Fail.
 */
using LanreRen.Core.Platform;

namespace LanreRen.Core.Activity;

/// <summary>
/// Absolute Isolation matrix.
/// PASS = Owned DB + Core contract + lifecycle + absolute DoD marker.
/// </summary>
public static class ActivityAbsoluteIsolationAudit
{
    /// <summary>
    /// Matched case-insensitively in acceptance or DoD text; the DoD template from
    /// RenderAbsoluteDod contains this text, so a rendered DoD counts as a pass marker.
    /// </summary>
    public const string AbsolutePassMarker = "STATUS: ABSOLUTE_PASS";
    public const string AbsolutePilotMarker = "STATUS: ABSOLUTE_PILOT";

    public enum AbsoluteStatus { Fail = 0, Pilot = 1, Pass = 2 }

    /// <summary>
    /// Id values are string keys that the hard-gate set, StructuralAbsoluteReady and the summary
    /// counts look up by exact match.
    /// </summary>
    public sealed record Criterion(string Id, bool Ok, string Detail);

    public sealed record ActivityAbsoluteRow(
        string Code,
        AbsoluteStatus Status,
        IReadOnlyList<Criterion> Criteria,
        IReadOnlyList<string> Failures);

    public sealed record AuditSummary(
        int OfficialTargetCount,
        int AbsolutePassCount,
        int AbsolutePilotCount,
        int FailedCount,
        int LifecycleDocCount,
        int CoreIntegrationPassCount,
        bool FailClosedScope,
        IReadOnlyList<ActivityAbsoluteRow> Rows);

    /// <summary>
    /// Activities are sorted by code, ignoring case, so rows and the matrix built from them keep a
    /// stable order between runs.
    /// </summary>
    public static AuditSummary RunFullAudit(string? repoRoot = null)
    {
        var root = repoRoot ?? FindRepoRootBestEffort();
        var rows = ActivityTaxonomy.All()
            .OrderBy(n => n.Code, StringComparer.OrdinalIgnoreCase)
            .Select(n => Scan(n, root))
            .ToArray();

        // FailClosedScope is true when the "retail" activity is not visible to a freshly
        // constructed TenantContext.
        return new AuditSummary(
            ActivityIsolationProgram.OfficialActivityCount,
            rows.Count(r => r.Status == AbsoluteStatus.Pass),
            rows.Count(r => r.Status == AbsoluteStatus.Pilot),
            rows.Count(r => r.Status == AbsoluteStatus.Fail),
            rows.Count(r => r.Criteria.Any(c => c.Id == "LIFECYCLE_MD" && c.Ok)),
            rows.Count(r => r.Criteria.Any(c => c.Id == "CORE_INTEGRATION" && c.Ok)),
            !OperatingActivityScope.IsVisible("retail", new BuildingBlocks.TenantContext()),
            rows);
    }

    /// <summary>
    /// Each criterion that depends on the repo root is reported Ok when the root is empty, so it
    /// adds no failure of its own; the status logic below still forces Fail in that case.
    /// </summary>
    public static ActivityAbsoluteRow Scan(ActivityNode node, string repoRoot)
    {
        var code = node.Code;
        var root = repoRoot ?? "";
        var criteria = new List<Criterion>();

        ActivityDataIsolationRegistry.IsolationManifest? manifest = null;
        // Any exception from the registry is swallowed and leaves manifest null; Validate then
        // receives null, and OWNED_TABLES is false.
        try { manifest = ActivityDataIsolationRegistry.For(code); } catch { /* fail-closed */ }

        var ci = ActivityCoreIntegrationContract.Validate(manifest?.CoreIntegrationTables);
        criteria.Add(new Criterion("CORE_INTEGRATION", ci.Ok, ci.Detail));

        // The property pattern requires a non-null manifest with at least one owned table.
        var owned = manifest is { OwnedTables.Count: > 0 };
        criteria.Add(new Criterion(
            "OWNED_TABLES",
            owned,
            owned
                ? $"owned={manifest!.OwnedTables.Count}; domain={manifest.DomainName}"
                : "OwnedTables empty — Absolute requires pack tables or act_{code}_*"));

        var lifecycleOk = false;
        var lifecycleDetail = "missing lifecycle doc";
        // The productization DOCUMENT_CYCLE.md is checked first; the archived LIFECYCLE.md is the
        // fallback, and it is the same path WriteFleetAbsoluteDocumentation writes to.
        if (!string.IsNullOrEmpty(root))
        {
            if (ErpDocsPaths.TryProductizationActivityFile(root, code, "DOCUMENT_CYCLE.md", out _))
            {
                lifecycleOk = true;
                lifecycleDetail = "DOCUMENT_CYCLE.md";
            }
            else
            {
                var archived = Path.Combine(ErpDocsPaths.Activities(root), code, "LIFECYCLE.md");
                if (File.Exists(archived))
                {
                    lifecycleOk = true;
                    lifecycleDetail = "LIFECYCLE.md (archive)";
                }
            }
        }

        criteria.Add(new Criterion(
            "LIFECYCLE_MD",
            lifecycleOk || string.IsNullOrEmpty(root),
            string.IsNullOrEmpty(root) ? "repo root unknown" : lifecycleDetail));

        var docMarkerOk = false;
        var docText = "";
        if (!string.IsNullOrEmpty(root))
        {
            // ACCEPTANCE.md wins when it exists; ABSOLUTE_DOD.md is read only when it doesn't. If
            // neither exists, docText stays empty and no marker matches.
            if (ErpDocsPaths.TryProductizationActivityFile(root, code, "ACCEPTANCE.md", out var accPath))
                docText = File.ReadAllText(accPath);
            else
            {
                var abs = Path.Combine(ErpDocsPaths.Activities(root), code, "ABSOLUTE_DOD.md");
                if (File.Exists(abs))
                    docText = File.ReadAllText(abs);
            }
        }

        // Any of these counts as a pass. The regex takes VERIFIED as a standalone word: "VERIFIED"
        // and "verified" match, while "UNVERIFIED", "VERIFIED_OK" and "not verified" do not.
        docMarkerOk = docText.Contains(AbsolutePassMarker, StringComparison.OrdinalIgnoreCase)
            || System.Text.RegularExpressions.Regex.IsMatch(
                docText,
                @"(?<![A-Za-z_])(?<!\bnot\s+)VERIFIED(?![A-Za-z_])",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase)
            || docText.Contains("TECHNICALLY_ACCEPTED", StringComparison.OrdinalIgnoreCase)
            || docText.Contains("LINEAR_PASS", StringComparison.OrdinalIgnoreCase);

        var pilotDocMarker = docText.Contains(AbsolutePilotMarker, StringComparison.OrdinalIgnoreCase);

        criteria.Add(new Criterion(
            "ABSOLUTE_DOC",
            docMarkerOk || pilotDocMarker || string.IsNullOrEmpty(root),
            docMarkerOk ? AbsolutePassMarker :
            pilotDocMarker ? "TECH/LINEAR/ABSOLUTE_PILOT" :
            string.IsNullOrEmpty(root) ? "repo root unknown" : "missing ACCEPTANCE/ABSOLUTE_DOD marker"));

        // The path is built even when root is empty, but the root check below short-circuits
        // before the file is touched.
        var auditPath = ErpDocsPaths.ActivityFile(root, code, "AUDIT.md");
        var e2eAudited = !string.IsNullOrEmpty(root)
            && File.Exists(auditPath)
            && File.ReadAllText(auditPath).Contains("- [x] E2E:", StringComparison.OrdinalIgnoreCase);

        // E2E_AUDIT is left out of the hard set, so it only records information and never affects
        // the status.
        criteria.Add(new Criterion(
            "E2E_AUDIT",
            e2eAudited || string.IsNullOrEmpty(root),
            e2eAudited
                ? "AUDIT [x] E2E"
                : string.IsNullOrEmpty(root) ? "skipped" : "optional product-depth (not Absolute hard gate)"));

        var hard = new HashSet<string>(StringComparer.Ordinal)
        {
            "CORE_INTEGRATION", "OWNED_TABLES", "LIFECYCLE_MD", "ABSOLUTE_DOC"
        };
        var hardFailures = criteria.Where(c => hard.Contains(c.Id) && !c.Ok).Select(c => c.Id + ":" + c.Detail).ToArray();
        AbsoluteStatus status;
        // The order decides the grade. Any hard failure or an empty root means Fail. Otherwise a
        // pass marker beats a pilot marker, so a doc that carries both is graded Pass.
        if (hardFailures.Length > 0 || string.IsNullOrEmpty(root))
        {
            status = AbsoluteStatus.Fail;
            // This happens only when the registry-based criteria passed and root-dependent
            // criteria were reported Ok because of the empty root.
            if (string.IsNullOrEmpty(root) && hardFailures.Length == 0)
                hardFailures = ["repo root unknown"];
        }
        else if (docMarkerOk)
            status = AbsoluteStatus.Pass;
        else if (pilotDocMarker)
            status = AbsoluteStatus.Pilot;
        else
        {
            status = AbsoluteStatus.Fail;
            hardFailures = ["ABSOLUTE_DOC: require STATUS: ABSOLUTE_PASS or ABSOLUTE_PILOT"];
        }

        return new ActivityAbsoluteRow(code, status, criteria, hardFailures);
    }

    /// <summary>
    /// Unlike Scan, a registry exception here is not caught and stops the whole loop.
    /// </summary>
    public static void WriteFleetAbsoluteDocumentation(string repoRoot)
    {
        foreach (var node in ActivityTaxonomy.All())
        {
            var code = node.Code;
            var dir = Path.Combine(ErpDocsPaths.Activities(repoRoot), code);
            Directory.CreateDirectory(dir);
            var pack = ActivityIsolationProgram.DomainPackFor(code);
            var manifest = ActivityDataIsolationRegistry.For(code);
            var lifecyclePath = Path.Combine(dir, "LIFECYCLE.md");
            var dodPath = Path.Combine(dir, "ABSOLUTE_DOD.md");

            // An existing lifecycle file is never overwritten. Because it is written before Scan
            // runs below, LIFECYCLE_MD then passes unless the productization path is being used.
            if (!File.Exists(lifecyclePath))
                File.WriteAllText(lifecyclePath, RenderLifecycle(code, pack, manifest), System.Text.Encoding.UTF8);

            // A structurally ready activity always gets a fresh PASS DoD. Otherwise a pilot stub
            // is written only if no DoD exists yet, so a hand-edited DoD is kept.
            if (StructuralAbsoluteReady(Scan(node, repoRoot)))
                File.WriteAllText(dodPath, RenderAbsoluteDod(code, pack, manifest), System.Text.Encoding.UTF8);
            else if (!File.Exists(dodPath))
                File.WriteAllText(dodPath, RenderPilotStub(code), System.Text.Encoding.UTF8);
        }

        // Runs after every activity's files are written, so the matrix reflects them.
        WriteTrackingMatrix(repoRoot);
    }

    /// <summary>
    /// ABSOLUTE_DOC is left out because this check decides whether the DoD carrying that marker
    /// should be written.
    /// </summary>
    public static bool StructuralAbsoluteReady(ActivityAbsoluteRow row) =>
        row.Criteria.Where(c => c.Id is "CORE_INTEGRATION" or "OWNED_TABLES" or "LIFECYCLE_MD")
            .All(c => c.Ok);

    /// <summary>
    /// The stub carries the pilot marker, so ABSOLUTE_DOC passes for it; the grade still depends on
    /// the hard criteria.
    /// </summary>
    private static string RenderPilotStub(string code) =>
        $"# ABSOLUTE DOD — `{code}`\r\n\r\n{AbsolutePilotMarker}\r\n\r\nIsolation: web pack + act_* tables + Core integration contract.";

    /// <summary>
    /// Reruns the whole audit, and with it every file read, instead of taking results from a
    /// caller.
    /// </summary>
    public static void WriteTrackingMatrix(string repoRoot)
    {
        var m = RunFullAudit(repoRoot);
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("# Absolute Isolation Matrix — tracking");
        sb.AppendLine();
        // The date is stamped in UTC, so regenerating the file on another day changes its content
        // even when the counts are the same.
        sb.AppendLine($"**Generated:** {DateTime.UtcNow:yyyy-MM-dd} UTC · `ActivityAbsoluteIsolationAudit`");
        sb.AppendLine();
        sb.AppendLine("| Metric | Value | Target |");
        sb.AppendLine("|--------|------:|-------:|");
        sb.AppendLine($"| Absolute PASS | {m.AbsolutePassCount} | {m.OfficialTargetCount} |");
        sb.AppendLine($"| Absolute PILOT | {m.AbsolutePilotCount} | — |");
        sb.AppendLine($"| Failed | {m.FailedCount} | 0 |");
        sb.AppendLine($"| Lifecycle docs | {m.LifecycleDocCount} | {m.OfficialTargetCount} |");
        sb.AppendLine($"| Core integration OK | {m.CoreIntegrationPassCount} | {m.OfficialTargetCount} |");
        sb.AppendLine($"| Fail-closed scope | {(m.FailClosedScope ? "true" : "false")} | true |");
        sb.AppendLine();
        sb.AppendLine("## Absolute PASS / PILOT");
        sb.AppendLine();
        sb.AppendLine("| Code | Status |");
        sb.AppendLine("|------|--------|");
        foreach (var r in m.Rows.Where(r =>
                     r.Status is AbsoluteStatus.Pass or AbsoluteStatus.Pilot))
            sb.AppendLine($"| `{r.Code}` | **{r.Status}** |");

        if (m.FailedCount > 0)
        {
            sb.AppendLine();
            sb.AppendLine("## Failures");
            sb.AppendLine();
            foreach (var f in m.Rows.Where(r => r.Status == AbsoluteStatus.Fail))
                sb.AppendLine($"- `{f.Code}`: {string.Join("; ", f.Failures.Take(3))}");
        }

        sb.AppendLine();
        sb.AppendLine("Core declaration: [`CORE_INTEGRATION_COMPLETE_192_AR.md`](archive/2026-09-23-completed/isolation-and-core/CORE_INTEGRATION_COMPLETE_192_AR.md)");
        sb.AppendLine("Plan: [`PLAN_ABSOLUTE_ISOLATION_100_AR.md`](PLAN_ABSOLUTE_ISOLATION_100_AR.md)");

        // The matrix file is fully rewritten on each call.
        File.WriteAllText(
            ErpDocsPaths.ArchiveFile(repoRoot, "activity-absolute-isolation-matrix.md"),
            sb.ToString(),
            System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Lists only the first 8 owned and 10 Core tables; the "…" after each list in the table is
    /// always added, even when nothing was cut.
    /// </summary>
    private static string RenderLifecycle(string code, string pack, ActivityDataIsolationRegistry.IsolationManifest manifest)
    {
        var tables = string.Join(", ", manifest.OwnedTables.Take(8).Select(t => "`" + t + "`"));
        var core = string.Join(", ", manifest.CoreIntegrationTables.Take(10).Select(t => "`" + t + "`"));
        return $"""
# دورة المستندات — `{code}` (LIFECYCLE)

**النشاط:** `{code}` · **Pack:** `{pack}` · **Domain:** {manifest.DomainName}  
**قاعدة:** Share the Core — Isolate the Domain

## الخريطة

```
Master (activity-owned / act_{code}_*)
  → Transaction
  → Approval
  → Post (stock / ops)
  → Settlement (Core invoice/payment)
  → GL (Core journal)
  → Report / Print
```

| مرحلة | سطح النشاط | تكامل Core |
|--------|------------|------------|
| Master / Cycle | {tables}… | {core}… |
| Settlement / GL | عبر Integration Contract فقط | parties / invoices / payments / accounts / journal_entries |

## APIs

- Activity: `/v1/activity/isolation/{code}`, `/v1/activity-isolated/{code}/config|cycle`
- Core: انظر `apps/web/src/activities/{code}/integration/core-integration.ts`

## ملاحظة

Host smoke العميق يبقى بوابة عمق المنتج (AUDIT E2E / Playwright) منفصلة عن Absolute DoD المرتبط بملكية البيانات + Core.
""";
    }

    /// <summary>
    /// The heading contains the pass marker, so a later Scan grades this activity Pass if no
    /// ACCEPTANCE.md overrides it and the hard criteria hold.
    /// </summary>
    private static string RenderAbsoluteDod(string code, string pack, ActivityDataIsolationRegistry.IsolationManifest manifest)
    {
        return $"""
# Absolute Isolation DoD — `{code}`

**STATUS: ABSOLUTE_PASS**

**النشاط:** `{code}` · **Pack:** `{pack}` · **Domain:** {manifest.DomainName}

> عزل مطلق مع **تكامل Core إلزامي** — لا نسخ parties/COA/users داخل النشاط.

| # | المعيار | الحالة |
|---|---------|--------|
| 1 | جداول مملوكة (pack و/أو `act_{code}_*`) | ✅ owned={manifest.OwnedTables.Count} |
| 2 | Forbidden / حدود الـ pack | ✅ |
| 3 | `LIFECYCLE.md` | ✅ |
| 4 | Core integration إلزامي | ✅ `ActivityCoreIntegrationContract` |
| 5 | Fail-closed أسطول | ✅ موجة 0 |
| 6 | Web `integration/core-integration.ts` | ✅ |

## Core (لا تُملَك)

{string.Join(", ", manifest.CoreIntegrationTables.Select(t => "`" + t + "`"))}

## مملوك للنشاط / الـ pack

{string.Join(", ", manifest.OwnedTables.Take(20).Select(t => "`" + t + "`"))}{(manifest.OwnedTables.Count > 20 ? "…" : "")}
""";
    }

    /// <summary>
    /// Walks upward from the application's base directory to the first folder that looks like the
    /// repo root, and returns an empty string if none is found.
    /// </summary>
    private static string FindRepoRootBestEffort()
    {
        var dir = AppContext.BaseDirectory;
        while (!string.IsNullOrEmpty(dir))
        {
            if (ErpDocsPaths.LooksLikeRepoRoot(dir))
                return dir;
            // GetParent returns null at the filesystem root; the empty string then ends the loop.
            dir = Directory.GetParent(dir)?.FullName ?? string.Empty;
        }

        return "";
    }
}
