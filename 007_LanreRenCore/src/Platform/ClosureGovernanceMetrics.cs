/*
 * Builds a closure scoreboard for a repository from documentation files, environment variables and
 * entity type metadata. Build is the entry point. It gathers audit counts, the shared-scope
 * percentage, Playwright catalog readiness, code-signing setup and UAT sheet status, and feeds
 * them to ComputeWeightedScore. It then packs those results and an isolation audit into a
 * Snapshot. Nothing is cached: every call reads the file system again, and the only shared state
 * is the constants and the static table-to-entity map.
 */
using System.Reflection;
using LanreRen.Core.Activity;

namespace LanreRen.Core.Platform;

/// <summary>
/// Quantitative closure targets (not narrative-only).
/// </summary>
public static class ClosureGovernanceMetrics
{
    public const string StatusPartial = "PARTIAL";
    public const string StatusCertified = "CERTIFIED";
    public const double WeightedScoreTarget = 75;

    public const string UatEvidenceRelativePath =
        "Docs/archive/2026-09-24-consolidated/UAT_WORKSPACE_3x3_EVIDENCE_AR.md";

    public static string ActivitiesDocsDir(string repoRoot) =>
        ErpDocsPaths.Activities(repoRoot);

    /// <summary>
    /// Counts each AUDIT.md file under the activities folder, at any depth, whose text contains a
    /// checked "- [x] E2E:" item, ignoring case. A file with several such lines still counts once,
    /// and a missing folder gives 0.
    /// </summary>
    public static int CountAuditE2EChecked(string repoRoot)
    {
        var activitiesDir = ActivitiesDocsDir(repoRoot);
        if (!Directory.Exists(activitiesDir))
            return 0;

        return Directory.EnumerateFiles(activitiesDir, "AUDIT.md", SearchOption.AllDirectories)
            .Count(file => File.ReadAllText(file).Contains(
                "- [x] E2E:",
                StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Counts every AUDIT.md file, checked or not, with the same folder rules as
    /// CountAuditE2EChecked.
    /// </summary>
    public static int CountAuditActivities(string repoRoot)
    {
        var activitiesDir = ActivitiesDocsDir(repoRoot);
        if (!Directory.Exists(activitiesDir))
            return 0;

        return Directory.EnumerateFiles(activitiesDir, "AUDIT.md", SearchOption.AllDirectories).Count();
    }

    /// <summary>
    /// Returns the percentage of policy shared-scoped tables whose mapped entity name appears among
    /// the given types that implement IOperatingActivityScoped. Types are matched by simple name,
    /// ignoring case, and a table missing from SharedTableToEntity never matches. For example, 9
    /// matches out of 12 tables gives 75.0.
    /// </summary>
    public static double SharedOperationalScopePercent(IEnumerable<Type> entityClrTypes)
    {
        var names = entityClrTypes
            .Where(t => typeof(IOperatingActivityScoped).IsAssignableFrom(t))
            .Select(t => t.Name)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var policyTables = OperatingActivityZeroLeakagePolicy.SharedScopedTableNames;
        // An empty policy list counts as fully scoped and also avoids dividing by zero.
        if (policyTables.Length == 0)
            return 100;

        var matched = policyTables.Count(table =>
            SharedTableToEntity.TryGetValue(table, out var entity) && names.Contains(entity));

        return 100.0 * matched / policyTables.Length;
    }

    /// <summary>
    /// Closure scoreboard driven by signed UAT sheet.
    /// </summary>
    public static (string Workspace, string Legal, string Support) ResolvePillars(string repoRoot)
    {
        // A missing or unsigned sheet leaves all three pillars PARTIAL, even if the text says
        // CERTIFIED.
        if (!IsUatEvidenceSigned(repoRoot))
            return (StatusPartial, StatusPartial, StatusPartial);

        var body = File.ReadAllText(UatEvidencePath(repoRoot));
        // This is a plain substring test, so "Workspace: CERTIFIED" anywhere in the sheet
        // certifies that pillar.
        var workspace = body.Contains("Workspace: CERTIFIED", StringComparison.OrdinalIgnoreCase)
            ? StatusCertified
            : StatusPartial;
        var legal = body.Contains("Legal: CERTIFIED", StringComparison.OrdinalIgnoreCase)
            ? StatusCertified
            : StatusPartial;
        var support = body.Contains("Support: CERTIFIED", StringComparison.OrdinalIgnoreCase)
            ? StatusCertified
            : StatusPartial;

        return (workspace, legal, support);
    }

    public static string UatEvidencePath(string repoRoot) =>
        ErpDocsPaths.UatEvidence(repoRoot);

    public static bool IsUatEvidencePresent(string repoRoot) =>
        File.Exists(UatEvidencePath(repoRoot));

    /// <summary>
    /// The sheet counts as signed only if it contains "STATUS: SIGNED" and not "STATUS: UNSIGNED",
    /// ignoring case. A sheet with both lines is treated as unsigned.
    /// </summary>
    public static bool IsUatEvidenceSigned(string repoRoot)
    {
        var path = UatEvidencePath(repoRoot);
        if (!File.Exists(path))
            return false;

        var body = File.ReadAllText(path);
        return body.Contains("STATUS: SIGNED", StringComparison.OrdinalIgnoreCase)
            && !body.Contains("STATUS: UNSIGNED", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Either environment variable with a non-blank value is enough. Otherwise the result depends
    /// only on whether the local signing script exists under tools.
    /// </summary>
    public static bool IsCodeSignConfigured(string repoRoot)
    {
        if (!string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("CODESIGN_PFX_PATH"))
            || !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("CODESIGN_THUMBPRINT")))
        {
            return true;
        }

        return File.Exists(Path.Combine(repoRoot, "tools", "codesign.local.ps1"));
    }

    /// <summary>
    /// Scores six parts: audit up to 25, growing linearly up to 85 checked audits; Playwright 15
    /// for fleet or 12 for forty; scope up to 20, full at 80 percent; pillars 15 each, capped at
    /// two; signing 10; UAT 5. The maximum is 105. For example, 34 audits, forty-only readiness, 60
    /// percent scope, 3 pillars, signing present and no UAT give 10+12+15+30+10+0 = 77.0.
    /// </summary>
    public static double ComputeWeightedScore(
        int auditE2E,
        bool playwrightReady,
        double scopePercent,
        int certifiedPillars,
        bool codeSignConfigured,
        bool uatEvidencePresent,
        bool playwrightFleetReady = false)
    {
        var auditScore = Math.Min(25, 25.0 * Math.Min(auditE2E, 85) / 85);
        var pwScore = playwrightFleetReady ? 15.0 : playwrightReady ? 12.0 : 0.0;
        var scopeScore = Math.Min(20, 20.0 * Math.Min(scopePercent, 80) / 80);
        // Negative pillar counts become 0, and counts above 2 add nothing more.
        var pillarScore = Math.Min(2, Math.Max(0, certifiedPillars)) * 15.0;
        var signScore = codeSignConfigured ? 10.0 : 0.0;
        var uatScore = uatEvidencePresent ? 5.0 : 0.0;

        return Math.Round(auditScore + pwScore + scopeScore + pillarScore + signScore + uatScore, 1);
    }

    public static Snapshot Build(
        string repoRoot,
        IEnumerable<Type> scopedEntityTypes)
    {
        var scopePct = SharedOperationalScopePercent(scopedEntityTypes);
        var playwrightFortyReady = ActivityPlaywrightFortyCatalog.MeetsTarget
            && File.Exists(ActivityPlaywrightFortyCatalog.FixturePath(repoRoot))
            && File.Exists(ActivityPlaywrightFortyCatalog.SpecPath(repoRoot));

        var playwrightFleetReady = ActivityPlaywrightFleetCatalog.MeetsTarget
            && File.Exists(ActivityPlaywrightFleetCatalog.FixturePath(repoRoot))
            && File.Exists(ActivityPlaywrightFleetCatalog.SpecPath(repoRoot));

        // Either catalog being ready sets playwrightReady. Fleet readiness is also passed on its
        // own so it can raise the 12 points to 15.
        var playwrightReady = playwrightFortyReady || playwrightFleetReady;

        var auditE2E = CountAuditE2EChecked(repoRoot);
        var uatPresent = IsUatEvidencePresent(repoRoot);
        var signed = IsCodeSignConfigured(repoRoot);
        var pillars = ResolvePillars(repoRoot);
        // Counts exact matches against StatusCertified. ResolvePillars returns only the two
        // constants, so this is the number of certified pillars.
        var certified = new[] { pillars.Workspace, pillars.Legal, pillars.Support }
            .Count(s => s == StatusCertified);

        var weighted = ComputeWeightedScore(
            auditE2E,
            playwrightReady,
            scopePct,
            certified,
            signed,
            uatPresent,
            playwrightFleetReady);

        // The isolation audit results are only copied into the snapshot; they do not affect the
        // weighted score.
        var absoluteAudit = ActivityAbsoluteIsolationAudit.RunFullAudit(repoRoot);

        // Arguments are positional and must follow the order of Snapshot's parameters. The leakage
        // gate is set when scope reaches 99.9 percent or more.
        return new Snapshot(
            auditE2E,
            CountAuditActivities(repoRoot),
            scopePct,
            scopePct >= 99.9,
            pillars.Workspace,
            pillars.Legal,
            pillars.Support,
            playwrightFortyReady,
            ActivityPlaywrightFortyCatalog.Count,
            playwrightFleetReady,
            ActivityPlaywrightFleetCatalog.Count,
            weighted,
            uatPresent,
            IsUatEvidenceSigned(repoRoot),
            signed,
            certified,
            absoluteAudit.AbsolutePassCount,
            absoluteAudit.AbsolutePilotCount,
            absoluteAudit.LifecycleDocCount,
            absoluteAudit.CoreIntegrationPassCount,
            absoluteAudit.FailClosedScope);
    }

    /// <summary>
    /// Maps policy table names, ignoring case, to entity names. nameof gives only the simple type
    /// name, which is what SharedOperationalScopePercent compares against Type.Name.
    /// </summary>
    private static readonly Dictionary<string, string> SharedTableToEntity =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["parties"] = nameof(Core.Crm.Party),
            ["products"] = nameof(Core.Inventory.Product),
            ["projects"] = nameof(Core.Masters.Project),
            ["commercial_invoices"] = nameof(Core.Commercial.CommercialInvoice),
            ["commercial_orders"] = nameof(Core.Commercial.CommercialOrder),
            ["commercial_quotes"] = nameof(Core.Commercial.CommercialQuote),
            ["commercial_payments"] = nameof(Core.Commercial.CommercialPayment),
            ["commercial_deliveries"] = nameof(Core.Commercial.CommercialDelivery),
            ["commercial_material_requests"] = nameof(Core.Commercial.CommercialMaterialRequest),
            ["stock_ledger"] = nameof(Core.Inventory.StockLedgerEntry),
            ["file_attachments"] = nameof(Core.Files.FileAttachment),
            ["workflow_definitions"] = nameof(Core.Workflows.WorkflowDefinition),
        };

    /// <summary>
    /// Holds one Build result. Build also fills the PARTIAL or CERTIFIED pillar strings, the
    /// catalog counts and the isolation audit figures.
    /// </summary>
    public sealed record Snapshot(
        int AuditE2ECheckedCount,
        int AuditActivityCount,
        double SharedOperationalScopePercent,
        bool LeakageGatePolicyTablesFullyScoped,
        string WorkspacePillar,
        string LegalPillar,
        string SupportPillar,
        bool PlaywrightFortyReady,
        int PlaywrightFortyCount,
        bool PlaywrightFleetReady,
        int PlaywrightFleetCount,
        double WeightedScore,
        bool UatEvidencePresent,
        bool UatEvidenceSigned,
        bool CodeSignConfigured,
        int CertifiedPillarCount,
        int AbsolutePassCount,
        int AbsolutePilotCount,
        int LifecycleDocCount,
        int CoreIntegrationPassCount,
        bool FailClosedScope);
}
