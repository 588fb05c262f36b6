/*
 * Scores every activity in the taxonomy for operational depth and writes the results as Markdown
 * reports. BuildFullAudit orders the activities and passes each one through Scan. Scan gathers
 * inventory, spec, screen-coverage and sidebar findings, turns failed checks into gaps, computes a
 * 0–100 internal score and picks a lifecycle status with ResolveStatus. The rows and their totals
 * are built once into an AuditSummary, which RunFullAudit returns and WriteDocumentation reuses,
 * so every report file reflects the same snapshot. The declaration order of GapSeverity drives
 * both the status choice and the gap counts in the reports.
 */
using LanreRen.Core.Finance;
using LanreRen.Core.Platform;

namespace LanreRen.Core.Activity;

/// <summary>Master operational depth audit — evidence-based depth scoring.</summary>
public static class ActivityOperationalDepthAudit
{
    /// <summary>
    /// Lazy in its default thread mode runs BuildFullAudit at most once per process, even when
    /// several callers race, so every later RunFullAudit and WriteDocumentation call sees that same
    /// summary.
    /// </summary>
    private static readonly Lazy<AuditSummary> FullAuditCache = new(BuildFullAudit);

    public static AuditSummary RunFullAudit() => FullAuditCache.Value;

    private static AuditSummary BuildFullAudit()
    {
        // Rows are sorted by category, then by code, both ignoring case; this order carries into
        // the matrix, the gap register and the capability groups, and it breaks ties in the report
        // ranking.
        var rows = ActivityTaxonomy.All()
            .OrderBy(n => n.Category, StringComparer.OrdinalIgnoreCase)
            .ThenBy(n => n.Code, StringComparer.OrdinalIgnoreCase)
            .Select(Scan)
            .ToArray();
        // OfficialTargetCount comes from the isolation program while DiscoveredCount is the number
        // of scanned rows, so the two can differ. The fourth count groups CiPass, LiveSpec and
        // Verified, so every verified row is counted there too. The gap totals only cover gaps
        // that were added, and the nav and spec entries are capped.
        return new AuditSummary(
            ActivityIsolationProgram.OfficialActivityCount,
            rows.Length,
            rows.Count(r => r.Status == DepthLifecycle.Verified),
            rows.Count(r => r.Status is DepthLifecycle.CiPass or DepthLifecycle.LiveSpec or DepthLifecycle.Verified),
            rows.Count(r => r.ProductDepthScore >= 100),
            rows.Count(r => r.Status == DepthLifecycle.Failed),
            rows.SelectMany(r => r.Gaps).Count(g => g.Severity == GapSeverity.Critical),
            rows.SelectMany(r => r.Gaps).Count(g => g.Severity == GapSeverity.Major),
            rows);
    }

    /// <summary>
    /// Resolves the activity's profile with a null second argument and delegates to the
    /// two-argument Scan; BuildFullAudit uses this overload for each taxonomy node.
    /// </summary>
    public static ActivityOperationalRow Scan(ActivityNode node)
    {
        var profile = ActivityCatalog.Resolve(node, null);
        return Scan(node, profile);
    }

    /// <summary>
    /// Builds one audit row. Each check below that fails appends an OperationalGap, and the gap
    /// list keeps the order of the checks. The internal score and the status are then derived from
    /// the same inputs.
    /// </summary>
    public static ActivityOperationalRow Scan(ActivityNode node, ActivityProfile profile)
    {
        var gaps = new List<OperationalGap>();
        var inv = TelriNiaActivityInventory.For(node.Code);
        var spec = ActivityOperationalSpecRegistry.For(node, profile);
        var specErrors = ActivityOperationalSpecRegistry.Validate(spec, profile);
        var parity = ActivityScreenCoverage.Analyze(profile);
        var sidebar = ActivitySidebarAudit.Scan(profile);

        var blueprintMissing = parity.BlueprintMissingScreens;
        // The blueprint counts as complete only when no blueprint screens are missing and no nav
        // item lacks a screen entitlement; this flag feeds the score, the status and the row.
        var blueprintComplete = blueprintMissing.Count == 0
                                && parity.NavItemsMissingScreenEntitlement.Count == 0;

        // A missing live operational spec is a Critical gap, so any row in this state ends as
        // Failed in ResolveStatus.
        if (!inv.LiveOperationalSpec)
            gaps.Add(new OperationalGap(
                "GENERIC_ACTIVITY_SHELL",
                GapSeverity.Critical,
                "ProductIdentity",
                "Activity still relies on generated/default operational content; it cannot be certified as activity-specific."));
        if (blueprintMissing.Count > 0)
            gaps.Add(new OperationalGap("BLUEPRINT_SCREEN", GapSeverity.Critical, "Screens", $"{blueprintMissing.Count} blueprint screens missing"));
        // Only the first three nav entitlement problems and the first five spec errors become
        // gaps, so the gap register can list fewer entries than were found; SpecValidationErrors
        // on the row still holds the full spec error count.
        foreach (var s in parity.NavItemsMissingScreenEntitlement.Take(3))
            gaps.Add(new OperationalGap("NAV_ENTITLEMENT", GapSeverity.Major, "Permissions", s));
        foreach (var err in specErrors.Take(5))
            gaps.Add(new OperationalGap("OPERATIONAL_SPEC", GapSeverity.Major, "Spec", err));

        // Sidebar defects that pass this filter become Critical gaps whatever their own level,
        // which forces Failed; the same filter decides SidebarVerified in the returned row.
        foreach (var defect in sidebar.Defects.Where(d => d.Severity <= ActivitySidebarAudit.DefectSeverity.Major))
            gaps.Add(new OperationalGap(defect.Code, GapSeverity.Critical, "Sidebar", defect.Message));

        // A profile is flagged as thin only when all five conditions hold: no purchasing, no
        // inventory, no vertical kind, not a dedicated finance group, and fewer than six screens.
        // For example, a five-screen profile with inventory enabled is not flagged.
        if (!profile.Features.Purchasing && !profile.Features.Inventory
            && ActivityOperationalBlueprint.VerticalKind(profile) == OperationalVerticalKind.None
            && !FinanceGroupCapability.IsDedicated(profile.Code)
            && profile.Screens.Count < 6)
            gaps.Add(new OperationalGap("THIN_PROFILE", GapSeverity.Major, "Coverage", "Minimal screens without vertical or commerce features"));

        // Any screen id beginning with FI- or RP-GL, ignoring case, counts as a GL surface.
        // Dedicated finance groups are exempt from the gap, but their HasGlIntegration still reads
        // false when they have no such screen.
        var hasGl = profile.Screens.Any(s =>
            s.StartsWith("FI-", StringComparison.OrdinalIgnoreCase)
            || s.StartsWith("RP-GL", StringComparison.OrdinalIgnoreCase));
        if (!hasGl && !FinanceGroupCapability.IsDedicated(profile.Code))
            gaps.Add(new OperationalGap("ACCOUNTING_SURFACE", GapSeverity.Major, "Accounting", "No FI-/GL report screens on profile"));

        // Product depth is scored separately from the internal score; anything under 100 adds a
        // Major gap and also rules out Verified.
        var product = ActivityProductDepth.Classify(node, profile);
        if (product.Score < 100)
            gaps.Add(new OperationalGap(
                "PRODUCT_DEPTH",
                GapSeverity.Major,
                "Product",
                $"Product depth {product.Score}/100 — {product.GapSummary}"));

        // Scoring and status use the uncapped spec error count and the total sidebar defect count,
        // including defects too minor to become gaps. So a single minor sidebar defect costs 10
        // points without adding any gap.
        var score = ComputeInternalScore(blueprintComplete, inv.LiveOperationalSpec, spec, specErrors.Count,
            sidebar.Defects.Count, profile);
        var status = ResolveStatus(gaps, blueprintComplete, inv, specErrors.Count, score, product.Score);
        // For example, 3 spec reports plus 2 profile screens starting with RP- gives a report count
        // of 5.
        var reportCount = spec.Reports.Count + profile.Screens.Count(s => s.StartsWith("RP-", StringComparison.OrdinalIgnoreCase));

        // Positional arguments must follow the record's parameter order. SidebarVerified is true
        // when no defect passes the gap filter above, which includes the case where there are no
        // defects at all.
        return new ActivityOperationalRow(
            node.Code,
            node.NameAr,
            node.NameEn,
            node.Category,
            ActivityIsolationProgram.DomainPackFor(node.Code),
            status,
            inv.DepthGate,
            inv.LiveOperationalSpec,
            blueprintComplete,
            blueprintMissing.Count,
            specErrors.Count,
            spec.DashboardKpis.Count,
            spec.PrimaryCycleScreenIds.Count,
            profile.Screens.Count,
            reportCount,
            hasGl,
            profile.Features.Inventory,
            profile.Features.Purchasing,
            sidebar.Defects.All(d => d.Severity > ActivitySidebarAudit.DefectSeverity.Major),
            score,
            product.Score,
            product.Tier,
            gaps);
    }

    /// <summary>
    /// Adds a fixed weight for each condition met, and the weights sum to 100. For example, a
    /// complete blueprint (25), a live spec (20), five KPIs (10), three cycle screens (0), no spec
    /// errors (10), one sidebar defect (0), inventory only (5) and one RP- screen (5) give 75.
    /// </summary>
    private static int ComputeInternalScore(
        bool blueprintComplete,
        bool liveSpec,
        ActivityOperationalSpec spec,
        int specErrors,
        int sidebarDefects,
        ActivityProfile profile)
    {
        var score = 0;
        if (blueprintComplete) score += 25;
        if (liveSpec) score += 20;
        if (spec.DashboardKpis.Count >= 5) score += 10;
        if (spec.PrimaryCycleScreenIds.Count >= 4) score += 10;
        if (specErrors == 0) score += 10;
        if (sidebarDefects == 0) score += 10;
        if (profile.Features.Inventory) score += 5;
        if (profile.Features.Purchasing) score += 5;
        if (profile.Screens.Any(s => s.StartsWith("RP-", StringComparison.OrdinalIgnoreCase))) score += 5;
        return Math.Min(100, score);
    }

    /// <summary>
    /// Picks the status in a fixed order. Any Critical gap gives Failed; next comes Verified; then
    /// CiPass or LiveSpec when the blueprint is complete with no spec errors; then Partial at a
    /// score of 50 or more; otherwise Analyzing. Major gaps alone never cause Failed.
    /// </summary>
    private static DepthLifecycle ResolveStatus(
        List<OperationalGap> gaps,
        bool blueprintComplete,
        TelriNiaInventoryRow inventory,
        int specErrors,
        int score,
        int productDepthScore)
    {
        if (gaps.Any(g => g.Severity == GapSeverity.Critical))
            return DepthLifecycle.Failed;

        // Verified needs all six conditions at once, and the gate must be exactly GREEN or BLUE,
        // compared case-sensitively. In the 75-point example, a product score of 100 still misses
        // the 85 threshold, so that row falls through to LiveSpec.
        var productVerified = productDepthScore >= 100
                              && score >= 85
                              && blueprintComplete
                              && specErrors == 0
                              && inventory.LiveOperationalSpec
                              && inventory.DepthGate is "GREEN" or "BLUE";

        if (productVerified)
            return DepthLifecycle.Verified;
        if (blueprintComplete && specErrors == 0)
        {
            // Scan adds a Critical gap whenever the live spec is absent, so rows from Scan in that
            // state have already returned Failed above.
            if (!inventory.LiveOperationalSpec) return DepthLifecycle.CiPass;
            return DepthLifecycle.LiveSpec;
        }

        // Reached when the blueprint is incomplete or spec errors exist. A missing nav entitlement
        // alone gives only a Major gap and caps the score at 75, because the 25 blueprint points
        // are lost, so such a row is Partial from 50 upward.
        if (score >= 50) return DepthLifecycle.Partial;
        return DepthLifecycle.Analyzing;
    }

    /// <summary>Write documentation artifacts to the docs archive root.</summary>
    public static void WriteDocumentation(string repoRoot)
    {
        // Uses the cached summary, so this does not rescan after an earlier RunFullAudit. The
        // archive directory is created if it is absent, and each writer below replaces its own
        // file.
        var summary = RunFullAudit();
        var docsDir = ErpDocsPaths.ArchiveRoot(repoRoot);
        Directory.CreateDirectory(docsDir);

        WriteMatrix(docsDir, summary);
        WriteCapabilityMap(docsDir, summary);
        WriteScreenAudit(docsDir, summary);
        WriteDocumentAudit(docsDir, summary);
        WriteWorkflowAudit(docsDir, summary);
        WriteAccountingAudit(docsDir, summary);
        WriteInventoryAudit(docsDir, summary);
        WriteReportAudit(docsDir, summary);
        WritePrintAudit(docsDir, summary);
        WriteGapRegister(docsDir, summary);
        WriteTestResults(docsDir, summary);
        WriteCompletionReport(docsDir, summary);
    }

    /// <summary>
    /// Writes one table row per audit row in BuildFullAudit's order. The generated time is the
    /// current UTC time, not the time the cached audit was built.
    /// </summary>
    private static void WriteMatrix(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-operational-matrix.md");
        using var w = new StreamWriter(path);
        w.WriteLine("# Activity Master Matrix — Operational Depth");
        w.WriteLine();
        w.WriteLine($"**Generated:** {DateTimeOffset.UtcNow:yyyy-MM-dd HH:mm} UTC");
        w.WriteLine();
        w.WriteLine(
            "| Code | AR | Category | Pack | Gate | Status | CI score | Product | Tier | KPIs | Cycle | Screens | Crit+Major gaps |");
        w.WriteLine("|------|----|----------|------|------|--------|--------:|--------:|------|-----:|------:|--------:|----------------:|");
        foreach (var r in summary.Rows)
        {
            // Given the enum's declaration order, severities at or below Major are Critical and
            // Major together.
            var gaps = r.Gaps.Count(g => g.Severity <= GapSeverity.Major);
            w.WriteLine(
                $"| {r.Code} | {r.NameAr} | {r.Category} | {r.DomainPackId} | {r.DepthGate} | {r.Status} | {r.InternalDepthScore} | {r.ProductDepthScore} | {r.ProductDepthTier} | {r.DashboardKpis} | {r.PrimaryCycleScreens} | {r.ProfileScreens} | {gaps} |");
        }

        w.WriteLine();
        w.WriteLine(
            $"**Target activities:** {summary.OfficialTargetCount} · **Scanned:** {summary.DiscoveredCount} · **VERIFIED (Master Loop):** {summary.VerifiedCount} · **Product 100%:** {summary.ProductDepth100Count}");
    }

    private static void WriteCapabilityMap(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-capability-map.md");
        // Groups are formed and ordered ignoring case, so category names that differ only in case
        // share one heading.
        var groups = summary.Rows.GroupBy(r => r.Category, StringComparer.OrdinalIgnoreCase)
            .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase);
        using var w = new StreamWriter(path);
        w.WriteLine("# Activity Capability Map (by category)");
        w.WriteLine();
        foreach (var g in groups)
        {
            w.WriteLine($"## {g.Key}");
            w.WriteLine();
            foreach (var r in g)
            {
                // The spec is looked up again here by code alone, rather than through the
                // profile-based overload used in Scan, to print its primary process text.
                var spec = ActivityOperationalSpecRegistry.For(r.Code);
                w.WriteLine($"- **{r.Code}** ({r.NameAr}): {spec.PrimaryProcessAr} · GL={r.HasGlIntegration} · Inv={r.HasInventoryIntegration} · Purch={r.HasPurchasingIntegration}");
            }

            w.WriteLine();
        }
    }

    private static void WriteScreenAudit(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-screen-audit.md");
        using var w = new StreamWriter(path);
        w.WriteLine("# Activity Screen Audit");
        w.WriteLine();
        // Lists rows that fail the blueprint check or that have spec errors.
        foreach (var r in summary.Rows.Where(r => !r.BlueprintComplete || r.SpecValidationErrors > 0))
        {
            w.WriteLine($"## `{r.Code}`");
            w.WriteLine($"- Blueprint missing: {r.BlueprintMissingCount} · Spec errors: {r.SpecValidationErrors}");
            w.WriteLine();
        }

        // The closing sentence depends only on blueprint completeness, so it can still appear
        // after rows that were listed only for spec errors.
        if (!summary.Rows.Any(r => !r.BlueprintComplete))
            w.WriteLine("All scanned profiles pass blueprint + nav entitlement (default pack resolution).");
    }

    private static void WriteDocumentAudit(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-document-audit.md");
        using var w = new StreamWriter(path);
        w.WriteLine("# Activity Document / Transaction Screens");
        w.WriteLine();
        w.WriteLine("Cycle screen ids from `ActivityOperationalSpec.PrimaryCycleScreenIds` (sample per activity with &lt;4 cycle screens flagged).");
        w.WriteLine();
        // The threshold of four matches the cycle-screen bonus in ComputeInternalScore.
        foreach (var r in summary.Rows.Where(r => r.PrimaryCycleScreens < 4))
            w.WriteLine($"- `{r.Code}`: only {r.PrimaryCycleScreens} primary cycle screens in spec");
    }

    private static void WriteWorkflowAudit(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-workflow-audit.md");
        // The closing quotes of the raw interpolated string sit at column zero, so no indentation
        // is trimmed and the text is written exactly as laid out; only the timestamp and the
        // purchasing count vary.
        File.WriteAllText(path, $"""
# Activity Workflow Audit

**Generated:** {DateTimeOffset.UtcNow:yyyy-MM-dd HH:mm} UTC

Workflow depth is tracked via doc-type phases in `/v1/operating-context` and WF-/AD-WF screens where entitled.
Full per-activity workflow matrices require Playwright operational loops (not automated as VERIFIED here).

Activities with purchasing enabled: **{summary.Rows.Count(r => r.HasPurchasingIntegration)}**
""");
    }

    private static void WriteAccountingAudit(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-accounting-audit.md");
        using var w = new StreamWriter(path);
        w.WriteLine("# Activity Accounting Integration Audit");
        w.WriteLine();
        w.WriteLine(
            $"With GL/FI surfaces: **{summary.Rows.Count(r => r.HasGlIntegration)}** / {summary.Rows.Count}");
        w.WriteLine();
        // Dedicated finance groups are listed here too when they lack FI- or RP-GL screens,
        // because this filter checks only HasGlIntegration.
        foreach (var r in summary.Rows.Where(r => !r.HasGlIntegration))
            w.WriteLine($"- `{r.Code}` — no FI-/RP-GL on profile (finance-suite may use BF-* instead)");
    }

    private static void WriteInventoryAudit(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-inventory-audit.md");
        using var w = new StreamWriter(path);
        w.WriteLine("# Activity Inventory Integration Audit");
        w.WriteLine();
        w.WriteLine($"Inventory feature enabled: **{summary.Rows.Count(r => r.HasInventoryIntegration)}** activities");
    }

    private static void WriteReportAudit(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-report-audit.md");
        using var w = new StreamWriter(path);
        w.WriteLine("# Activity Report Audit");
        w.WriteLine();
        // Takes the top 30 by report count. OrderByDescending is a stable sort, so ties keep the
        // category-then-code order.
        foreach (var r in summary.Rows.OrderByDescending(r => r.OperationalReports).Take(30))
            w.WriteLine($"- `{r.Code}`: ~{r.OperationalReports} report surfaces (spec + RP-* screens)");
    }

    private static void WritePrintAudit(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-print-audit.md");
        // The text is fixed and the summary is not read.
        File.WriteAllText(path, """
# Activity Print Audit

Printing uses unified TelriNia print/preview commands (`nav.file.print`, invoice templates, ZATCA template for SA).
Per-activity print QA is part of operational scenario tests (manual / Playwright).

See `apps/web/src/module-settings.tsx` (ZATCA/ETA) and commercial invoice print flows.
""");
    }

    private static void WriteGapRegister(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-gap-register.md");
        using var w = new StreamWriter(path);
        w.WriteLine("# Activity Gap Register");
        w.WriteLine();
        w.WriteLine("| Activity | Severity | Category | Code | Message |");
        w.WriteLine("|----------|----------|----------|------|---------|");
        foreach (var r in summary.Rows)
        {
            // Pipes in messages are replaced so they do not split the Markdown table cell; a row
            // with no gaps writes nothing.
            foreach (var g in r.Gaps)
                w.WriteLine($"| {r.Code} | {g.Severity} | {g.Category} | {g.Code} | {g.Message.Replace('|', '/')} |");
        }
    }

    private static void WriteTestResults(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-test-results.md");
        // Only the timestamp and the verified and scanned counts come from the audit; the suite
        // table is fixed text.
        File.WriteAllText(path, $"""
# Activity Operational — Automated Test Results

**Generated:** {DateTimeOffset.UtcNow:yyyy-MM-dd HH:mm} UTC

| Suite | Purpose |
|-------|---------|
| `ActivityOperationalDepthTests` | Blueprint + industry pack |
| `ActivityTrueDepth178Tests` | Sidebar + KPI + cycle depth |
| `ActivitySidebarAuditTests` | 287 sidebar contract |
| `ActivityOperationalDepthAuditTests` | Master depth audit rows |
| `OperatingActivityResolverTests` | Context-aligned pins |
| `leakage-gate.ps1` | 255 isolation rules |

**Audit snapshot:** {summary.VerifiedCount} VERIFIED / {summary.DiscoveredCount} scanned (strict gate).
""");
    }

    private static void WriteCompletionReport(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-completion-report.md");
        using var w = new StreamWriter(path);
        w.WriteLine("# Activity Operational Completion Report");
        w.WriteLine();
        w.WriteLine(
            "> **Honest status:** `VERIFIED` = CI blueprint + live spec + internal score ≥85 + **product depth 100** (`ActivityProductDepth`). Field-level / Playwright / UAT are **not** included.");
        w.WriteLine();
        w.WriteLine("| Metric | Value |");
        w.WriteLine("|--------|------:|");
        w.WriteLine($"| Official target | {summary.OfficialTargetCount} |");
        w.WriteLine($"| Discovered | {summary.DiscoveredCount} |");
        w.WriteLine($"| VERIFIED (Master Loop auto) | {summary.VerifiedCount} |");
        w.WriteLine($"| Product depth 100% | {summary.ProductDepth100Count} |");
        // CiPassCount also includes LiveSpec and Verified rows, hence the combined label.
        w.WriteLine($"| CI pass / live spec | {summary.CiPassCount} |");
        w.WriteLine($"| Failed (critical) | {summary.FailedCount} |");
        w.WriteLine($"| Critical gaps (all) | {summary.CriticalGaps} |");
        w.WriteLine($"| Major gaps (all) | {summary.MajorGaps} |");
        w.WriteLine();
        w.WriteLine("API: `GET /v1/platform/operational-depth-audit`");
        w.WriteLine();
        w.WriteLine("Regenerate docs: `TELRINIA_WRITE_OP_DEPTH_DOCS=1` + `ActivityOperationalDepthAuditTests.Write_operational_depth_documentation`");
    }

    public enum DepthLifecycle
    {
        Discovered,
        Analyzing,
        Partial,
        CiPass,
        LiveSpec,
        Testing,
        Failed,
        Shell,
        Integrated,
        Verified
    }

    /// <summary>
    /// Declaration order matters: Critical is the lowest value, so comparisons such as &lt;= Major
    /// select Critical and Major together.
    /// </summary>
    public enum GapSeverity
    {
        Critical,
        Major,
        Minor
    }

    public sealed record OperationalGap(
        string Code,
        GapSeverity Severity,
        string Category,
        string Message);

    /// <summary>
    /// Holds one activity's audit result. The counts are stored in full even where the gap list is
    /// capped.
    /// </summary>
    public sealed record ActivityOperationalRow(
        string Code,
        string NameAr,
        string NameEn,
        string Category,
        string DomainPackId,
        DepthLifecycle Status,
        string DepthGate,
        bool LiveOperationalSpec,
        bool BlueprintComplete,
        int BlueprintMissingCount,
        int SpecValidationErrors,
        int DashboardKpis,
        int PrimaryCycleScreens,
        int ProfileScreens,
        int OperationalReports,
        bool HasGlIntegration,
        bool HasInventoryIntegration,
        bool HasPurchasingIntegration,
        bool SidebarVerified,
        int InternalDepthScore,
        int ProductDepthScore,
        string ProductDepthTier,
        IReadOnlyList<OperationalGap> Gaps);

    /// <summary>
    /// Totals over Rows, computed once by BuildFullAudit.
    /// </summary>
    public sealed record AuditSummary(
        int OfficialTargetCount,
        int DiscoveredCount,
        int VerifiedCount,
        int CiPassCount,
        int ProductDepth100Count,
        int FailedCount,
        int CriticalGaps,
        int MajorGaps,
        IReadOnlyList<ActivityOperationalRow> Rows);
}
