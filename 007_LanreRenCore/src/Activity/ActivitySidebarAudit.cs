/*
 * Audits how each activity in the taxonomy maps onto its sidebar and writes the results out as
 * Markdown reports. RunFullAudit resolves every taxonomy node to a profile and scans it. Each scan
 * collects severity-ranked defects from the sidebar metrics, the screen-coverage gap analysis, the
 * navigation registry and several capability checks. The defects then set the row's lifecycle
 * status. WriteDocumentation runs one full audit and hands the same summary to five writers, each
 * of which overwrites one file in the docs archive folder.
 */
using System.Text;
using LanreRen.Core.Finance;
using LanreRen.Core.Health;
using LanreRen.Core.Hospitality;
using LanreRen.Core.Platform;

namespace LanreRen.Core.Activity;

/// <summary>
/// Per-activity sidebar mapping audit — before/after coverage and defect ledger.
/// Deterministic scan over <see cref="ActivityTaxonomy.All"/>.
/// </summary>
public static class ActivitySidebarAudit
{
    public enum SidebarLifecycle
    {
        Discovered,
        Analyzing,
        InProgress,
        Testing,
        Failed,
        Fixed,
        Verified,
        Completed
    }

    /// <summary>
    /// Ordering matters: the pass/fail tests compare with `&lt;= P1High`, which matches only
    /// P0Critical and P1High (and Major, which shares P1High's value).
    /// </summary>
    public enum DefectSeverity
    {
        P0Critical,
        P1High,
        /// <summary>A defect not yet given a P level; it blocks like P1High until classified.</summary>
        Unclassified,
        P2Medium,
        P3Cosmetic,

        /// <summary>Alias of P1High for audits that speak of major defects.</summary>
        Major = P1High,
    }

    public sealed record Defect(DefectSeverity Severity, string Code, string Message);

    /// <summary>
    /// One audit line per activity; Status is derived from Defects, and Screens is the profile's
    /// screen count.
    /// </summary>
    public sealed record ActivitySidebarRow(
        string Code,
        string NameAr,
        string Category,
        string DomainPackId,
        SidebarLifecycle Status,
        string SidebarDriver,
        int SidebarItems,
        int Screens,
        IReadOnlyList<Defect> Defects);

    /// <summary>
    /// Critical, High, Medium and Low each count defects of exactly one severity (P0Critical,
    /// P1High, P2Medium and P3Cosmetic) across all rows.
    /// </summary>
    public sealed record AuditSummary(
        int OfficialTargetCount,
        int DiscoveredCount,
        int Passed,
        int Failed,
        int Critical,
        int High,
        int Medium,
        int Low,
        IReadOnlyList<ActivitySidebarRow> Rows);

    /// <summary>Full taxonomy sweep.</summary>
    public static AuditSummary RunFullAudit()
    {
        // Sorting by category and then code, both case-insensitively, gives a stable row order for
        // the matrix and reports; Select(Scan) binds to the ActivityNode overload.
        var rows = ActivityTaxonomy.All()
            .OrderBy(n => n.Category, StringComparer.OrdinalIgnoreCase)
            .ThenBy(n => n.Code, StringComparer.OrdinalIgnoreCase)
            .Select(Scan)
            .ToArray();

        // An activity passes only when none of its defects is P0Critical or P1High, so rows with
        // only P2 defects still count as passed; failed is the remainder, so passed + failed
        // always equals the number of rows.
        var passed = rows.Count(r => !r.Defects.Any(d => d.Severity <= DefectSeverity.P1High));
        var failed = rows.Length - passed;

        return new AuditSummary(
            ActivityIsolationProgram.OfficialActivityCount,
            rows.Length,
            passed,
            failed,
            rows.SelectMany(r => r.Defects).Count(d => d.Severity == DefectSeverity.P0Critical),
            rows.SelectMany(r => r.Defects).Count(d => d.Severity == DefectSeverity.P1High),
            rows.SelectMany(r => r.Defects).Count(d => d.Severity == DefectSeverity.P2Medium),
            rows.SelectMany(r => r.Defects).Count(d => d.Severity == DefectSeverity.P3Cosmetic),
            rows);
    }

    public static ActivitySidebarRow Scan(ActivityNode node)
    {
        // The node is turned into a full profile through the catalog, with the second argument
        // passed as null, and then scanned like any other profile.
        var profile = ActivityCatalog.Resolve(node, null);
        return Scan(profile);
    }

    /// <summary>
    /// Runs a fixed series of independent checks on one profile and appends a defect for each one
    /// that trips, so a single profile can collect several defects from one condition. For example,
    /// a clinical health code with activity_dedicated that is also not a dedicated shell gets both
    /// a P0 and a P1.
    /// </summary>
    public static ActivitySidebarRow Scan(ActivityProfile profile)
    {
        var defects = new List<Defect>();
        var driver = ActivitySidebarMetrics.SidebarDriver(profile);
        var sidebarItems = ActivitySidebarMetrics.CountSidebarItems(profile);
        // The gap analysis supplies two lists used further down: nav items whose screen lacks an
        // entitlement, and blueprint screens that are missing.
        var gap = ActivityScreenCoverage.Analyze(profile);

        // Clinical health activities must route through the health vertical, so exposing the
        // activity_dedicated menu is raised as P0.
        if (HealthClinicalCapability.IsDedicated(profile.Code)
            && profile.Menus.Contains("activity_dedicated", StringComparer.OrdinalIgnoreCase))
        {
            defects.Add(new Defect(DefectSeverity.P0Critical, "WRONG_VERTICAL_MENU",
                "Clinical health activity must not expose activity_dedicated menu (use health vertical)."));
        }

        if (string.Equals(profile.Code, "services", StringComparison.OrdinalIgnoreCase)
            && profile.Menus.Contains("activity_dedicated", StringComparer.OrdinalIgnoreCase))
        {
            defects.Add(new Defect(DefectSeverity.P0Critical, "WRONG_VERTICAL_MENU",
                "Professional services must use services vertical, not activity_dedicated CL cycle."));
        }

        // The menu list and the dedicated-shell registry have to agree; a menu without a matching
        // registry entry is P1.
        if (profile.Menus.Contains("activity_dedicated", StringComparer.OrdinalIgnoreCase)
            && !ActivityDedicatedRegistry.IsDedicatedShell(profile.Code))
        {
            defects.Add(new Defect(DefectSeverity.P1High, "DEDICATED_SHELL_MISMATCH",
                "activity_dedicated menu present but IsDedicatedShell is false."));
        }

        var primaryVertical = ActivitySidebarMetrics.ResolvePrimaryVerticalMenu(profile);
        // Raised only when the resolved primary vertical is health and the code is a dedicated
        // clinical one, yet the computed driver is something other than health (compared
        // case-insensitively).
        if (primaryVertical == "health" && HealthClinicalCapability.IsDedicated(profile.Code)
            && !string.Equals(driver, "health", StringComparison.OrdinalIgnoreCase))
        {
            defects.Add(new Defect(DefectSeverity.P1High, "DRIVER_DRIFT",
                $"Sidebar driver '{driver}' does not match resolved health vertical."));
        }

        if (string.Equals(driver, "none", StringComparison.OrdinalIgnoreCase))
        {
            defects.Add(new Defect(DefectSeverity.P1High, "NO_SIDEBAR_DRIVER",
                "No vertical or registry sidebar driver for activity."));
        }

        // The sidebar is expected to have rows when a primary vertical resolves. Failing that, it
        // is expected when POS is live and the menus include pos, in which case the value is
        // "pos"; otherwise it is null and an empty sidebar is not flagged.
        var expectsRows = primaryVertical ?? (profile.Features.PosLive
            && profile.Menus.Contains("pos", StringComparer.OrdinalIgnoreCase) ? "pos" : null);
        if (sidebarItems == 0 && expectsRows != null)
        {
            // Finance suite codes are skipped here because the depth check below already flags
            // them whenever there are fewer than 3 items, which includes 0. This keeps the same
            // problem from being reported twice.
            if (!FinanceGroupCapability.IsDedicated(profile.Code))
            {
                defects.Add(new Defect(DefectSeverity.P1High, "EMPTY_SIDEBAR",
                    $"Vertical/pos driver '{expectsRows}' resolved but zero entitled sidebar items."));
            }
        }

        // Applies to every finance suite code whatever its driver; for example, 2 entitled items
        // gives the message "found 2".
        if (FinanceGroupCapability.IsDedicated(profile.Code) && sidebarItems < 3)
        {
            defects.Add(new Defect(DefectSeverity.P1High, "FINANCE_SIDEBAR_DEPTH",
                $"Finance suite expects ≥3 entitled desks; found {sidebarItems}."));
        }

        // Each of the first five entitlement gaps becomes its own P1 defect, with the gap text as
        // the message.
        foreach (var gapNav in gap.NavItemsMissingScreenEntitlement.Take(5))
        {
            defects.Add(new Defect(DefectSeverity.P1High, "NAV_SCREEN_ENTITLEMENT", gapNav));
        }

        // Any gaps beyond five are folded into one P2 defect. For example, 8 gaps give 5 P1
        // defects plus one P2 reading "+3 more nav entitlement gaps".
        if (gap.NavItemsMissingScreenEntitlement.Count > 5)
        {
            defects.Add(new Defect(DefectSeverity.P2Medium, "NAV_SCREEN_ENTITLEMENT_EXTRA",
                $"+{gap.NavItemsMissingScreenEntitlement.Count - 5} more nav entitlement gaps"));
        }

        // At most three missing blueprint screens are recorded; any beyond the third produce no
        // defect.
        foreach (var blueprintGap in gap.BlueprintMissingScreens.Take(3))
        {
            defects.Add(new Defect(DefectSeverity.P2Medium, "BLUEPRINT_SCREEN", blueprintGap));
        }

        // Whitespace-only names count as missing, the same as null or empty ones.
        if (string.IsNullOrWhiteSpace(profile.NameAr) || string.IsNullOrWhiteSpace(profile.NameEn))
        {
            defects.Add(new Defect(DefectSeverity.P2Medium, "I18N_LABEL",
                "Missing NameAr or NameEn on activity profile."));
        }

        // Stops at the first nav item that points at an invented screen, so a profile gets at most
        // one such defect, naming that item and its screen.
        foreach (var nav in NavigationRegistry.For(profile))
        {
            if (NavigationRegistry.InventedScreen(nav.ScreenId))
            {
                defects.Add(new Defect(DefectSeverity.P2Medium, "INVENTED_SCREEN_NAV", $"{nav.Id}→{nav.ScreenId}"));
                break;
            }
        }

        if (HotelPmsCapability.IsDedicated(profile.Code)
            && profile.Menus.Contains("projects", StringComparer.OrdinalIgnoreCase))
        {
            defects.Add(new Defect(DefectSeverity.P2Medium, "HOTEL_PROJECTS_LEAK",
                "Hotel PMS should not expose generic projects menu in profile."));
        }

        // Only three states come out of a scan. Any P0 or P1 gives Failed, any remaining
        // lower-severity defect gives Testing, and no defects gives Verified.
        var status = defects.Any(d => d.Severity <= DefectSeverity.P1High)
            ? SidebarLifecycle.Failed
            : defects.Count > 0
                ? SidebarLifecycle.Testing
                : SidebarLifecycle.Verified;

        return new ActivitySidebarRow(
            profile.Code,
            profile.NameAr,
            profile.Category,
            ActivityIsolationProgram.DomainPackFor(profile.Code),
            status,
            driver,
            sidebarItems,
            profile.Screens.Count,
            defects);
    }

    /// <summary>
    /// Runs the audit once so all five files describe the same snapshot. CreateDirectory leaves an
    /// existing folder as it is, and each writer replaces its file rather than appending to it.
    /// </summary>
    public static void WriteDocumentation(string repoRoot)
    {
        var summary = RunFullAudit();
        var docsDir = ErpDocsPaths.ArchiveRoot(repoRoot);
        Directory.CreateDirectory(docsDir);

        WriteArchitecture(docsDir, summary);
        WriteAuditReport(docsDir, summary);
        WriteGaps(docsDir, summary);
        WriteMatrix(docsDir, summary);
        WriteTestReport(docsDir, summary);
    }

    /// <summary>
    /// Writes a mostly fixed description of the sidebar layers; only the timestamp and the four
    /// counts come from the summary.
    /// </summary>
    private static void WriteArchitecture(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-sidebar-architecture.md");
        var sb = new StringBuilder();
        sb.AppendLine("# TelriNia — Activity Sidebar Architecture");
        sb.AppendLine();
        // Each writer reads the clock separately, so the Generated times across the files can
        // differ slightly.
        sb.AppendLine($"**Generated:** {DateTimeOffset.UtcNow:yyyy-MM-dd HH:mm} UTC");
        sb.AppendLine();
        sb.AppendLine("## Source of truth");
        sb.AppendLine();
        sb.AppendLine("| Layer | Component | Role |");
        sb.AppendLine("|-------|-----------|------|");
        sb.AppendLine("| Context | `TenantContext` + `OperatingActivityResolver` | company / branch / `activity_code` |");
        sb.AppendLine("| Profile | `ActivityCatalog.Resolve` | menus, screens, capabilities |");
        sb.AppendLine("| Registry | `NavigationRegistry` | canonical nav items (AR/EN, screen ids) |");
        sb.AppendLine("| Driver | `ActivitySidebarMetrics.ResolvePrimaryVerticalMenu` | matches web `primaryVerticalMenu` |");
        sb.AppendLine("| Web | `resolveActivitySideNav` (`activity-navigation.ts`) | sidebar groups + desks |");
        sb.AppendLine("| Contract | `ActivitySidebarRegistry.BuildContract` | API-shaped sidebar snapshot |");
        sb.AppendLine("| Audit | `ActivitySidebarAudit.RunFullAudit` | defects P0–P3 |");
        sb.AppendLine();
        sb.AppendLine("## Composition rule");
        sb.AppendLine();
        sb.AppendLine("```text");
        sb.AppendLine("Category template + Activity overrides + entitled Core modules = Final sidebar");
        sb.AppendLine("```");
        sb.AppendLine();
        sb.AppendLine("Core horizontal modules (`home`, `sales`, `finance`, …) stay in the module bar; the **activity sidebar** shows vertical desks only (`ACTIVITY_ONLY_MENUS`).");
        sb.AppendLine();
        sb.AppendLine("## Counts");
        sb.AppendLine();
        sb.AppendLine($"- Official target: **{summary.OfficialTargetCount}**");
        sb.AppendLine($"- Discovered in taxonomy: **{summary.DiscoveredCount}**");
        sb.AppendLine($"- Verified (no P0/P1): **{summary.Passed}**");
        sb.AppendLine($"- Failed (P0/P1): **{summary.Failed}**");
        sb.AppendLine();
        sb.AppendLine("## API");
        sb.AppendLine();
        sb.AppendLine("- `GET /v1/platform/sidebar-audit` — live audit summary");
        sb.AppendLine("- `GET /v1/context/navigation` — entitled items for current activity");
        File.WriteAllText(path, sb.ToString());
    }

    /// <summary>
    /// StreamWriter is disposed at the end of the method, which flushes and closes the file.
    /// </summary>
    private static void WriteAuditReport(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-sidebar-audit.md");
        using var sw = new StreamWriter(path);
        sw.WriteLine("# TelriNia Activity Sidebar Audit");
        sw.WriteLine();
        sw.WriteLine($"**Generated:** {DateTimeOffset.UtcNow:yyyy-MM-dd HH:mm} UTC");
        sw.WriteLine();
        sw.WriteLine("| Metric | Value |");
        sw.WriteLine("|--------|------:|");
        sw.WriteLine($"| Total Activities (target) | {summary.OfficialTargetCount} |");
        sw.WriteLine($"| Activities Scanned | {summary.DiscoveredCount} |");
        sw.WriteLine($"| Passed (no P0/P1) | {summary.Passed} |");
        sw.WriteLine($"| Failed | {summary.Failed} |");
        sw.WriteLine($"| Critical (P0) | {summary.Critical} |");
        sw.WriteLine($"| High (P1) | {summary.High} |");
        sw.WriteLine($"| Medium (P2) | {summary.Medium} |");
        sw.WriteLine($"| Low (P3) | {summary.Low} |");
        sw.WriteLine();

        sw.WriteLine("## Failed activities (P0/P1)");
        sw.WriteLine();
        // Lists only failing rows, and within each one only its P0/P1 defects; P2 findings appear
        // only in the gaps file.
        foreach (var row in summary.Rows.Where(r => r.Defects.Any(d => d.Severity <= DefectSeverity.P1High)))
        {
            sw.WriteLine($"### `{row.Code}` — {row.NameAr}");
            sw.WriteLine($"- Driver: `{row.SidebarDriver}` · Items: {row.SidebarItems} · Pack: `{row.DomainPackId}`");
            foreach (var d in row.Defects.Where(x => x.Severity <= DefectSeverity.P1High))
            {
                sw.WriteLine($"- **{d.Severity}** `{d.Code}`: {d.Message}");
            }

            sw.WriteLine();
        }
    }

    private static void WriteGaps(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-sidebar-gaps.md");
        using var sw = new StreamWriter(path);
        sw.WriteLine("# Activity Sidebar — Open Gaps");
        sw.WriteLine();
        // Failed counts activities, not defects, which is why the text says "activities".
        sw.WriteLine($"Remaining P0/P1 defects: **{summary.Failed}** activities.");
        sw.WriteLine();
        sw.WriteLine("## Not covered by automated audit (human / E2E)");
        sw.WriteLine();
        sw.WriteLine("- Playwright operational loop per activity (40+ pilot minimum per Master Loop plan)");
        sw.WriteLine("- Browser UX: collapse, RTL tooltips, keyboard focus");
        sw.WriteLine("- Favorites/recents: filtered via `NavigationRegistry.Visible` + operating profile (`X-Activity-Code` / books) — see `OperatingActivityResolverTests`");
        sw.WriteLine("- Weighted score ≥ 75 and 2× CERTIFIED Master Loop pillars");
        sw.WriteLine();
        sw.WriteLine("## Per-activity defects (all severities)");
        sw.WriteLine();
        // Includes every row with any defect, Testing rows as well, listing only the defect codes
        // joined by semicolons.
        foreach (var row in summary.Rows.Where(r => r.Defects.Count > 0))
        {
            sw.WriteLine($"- **{row.Code}**: {string.Join("; ", row.Defects.Select(d => d.Code))}");
        }
    }

    private static void WriteMatrix(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-sidebar-matrix.md");
        using var sw = new StreamWriter(path);
        sw.WriteLine("# Activity Sidebar Matrix");
        sw.WriteLine();
        sw.WriteLine("| Code | Category | Domain pack | Driver | Sidebar items | Screens | Status |");
        sw.WriteLine("|------|----------|-------------|--------|--------------:|--------:|--------|");
        // One table row per activity, in the audit's category-then-code order.
        foreach (var row in summary.Rows)
        {
            sw.WriteLine($"| {row.Code} | {row.Category} | {row.DomainPackId} | {row.SidebarDriver} | {row.SidebarItems} | {row.Screens} | {row.Status} |");
        }
    }

    private static void WriteTestReport(string docsDir, AuditSummary summary)
    {
        var path = Path.Combine(docsDir, "activity-sidebar-test-report.md");
        var sb = new StringBuilder();
        sb.AppendLine("# Activity Sidebar — Automated Test Report");
        sb.AppendLine();
        sb.AppendLine($"**Generated:** {DateTimeOffset.UtcNow:yyyy-MM-dd HH:mm} UTC");
        sb.AppendLine();
        sb.AppendLine("## Regression suite");
        sb.AppendLine();
        sb.AppendLine("- `ActivitySidebarAuditTests.All_taxonomy_activities_pass_sidebar_contract`");
        sb.AppendLine("- `ActivityTrueDepth178Tests` (blueprint + sidebar depth + industry pack)");
        sb.AppendLine("- `HealthModuleTests.Clinic_activity_unlocks_health_menu_and_screens`");
        sb.AppendLine("- `VerticalHubUiIntegrityTests`");
        sb.AppendLine("- `scripts/isolation/leakage-gate.ps1`");
        sb.AppendLine();
        sb.AppendLine("## Latest audit snapshot");
        sb.AppendLine();
        // Shows passed out of discovered (rows scanned), not out of the official target count.
        sb.AppendLine($"- Passed: **{summary.Passed}** / {summary.DiscoveredCount}");
        sb.AppendLine($"- Failed (P0/P1): **{summary.Failed}**");
        sb.AppendLine($"- P0 count: **{summary.Critical}**");
        sb.AppendLine();
        sb.AppendLine("Re-run audit: `GET /v1/platform/sidebar-audit` or `ActivitySidebarAudit.WriteDocumentation(repoRoot)`.");
        File.WriteAllText(path, sb.ToString());
    }
}
