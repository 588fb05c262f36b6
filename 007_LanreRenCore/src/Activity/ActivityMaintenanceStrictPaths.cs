/*
 * Lists the paths that an activity's isolation work touches and builds, for one activity code, the
 * files a new activity needs and a five-step maintenance checklist. Both methods fill the {code}
 * token in the web paths with an ordinal, case-sensitive replace. Backend, script and doc paths
 * have no token and pass through unchanged. Neither method checks code, so an empty code gives
 * "apps/web/src/activities//".
 */
namespace LanreRen.Core.Activity;

/// <summary>Strict add/maintain paths — no shared packs, per-code isolation.</summary>
public static class ActivityMaintenanceStrictPaths
{
    public const string Taxonomy = "backend/core/Activity/ActivityTaxonomy.cs";
    public const string PerCodeRegistry = "backend/core/Activity/ActivityPerCodeIsolationRegistry.generated.cs";
    /// <summary>
    /// MaintenanceTouchOrder names this path and LeakageGate as literal text instead of using these
    /// constants, so renaming a constant leaves the checklist text unchanged.
    /// </summary>
    public const string IsolationProgram = "backend/core/Activity/ActivityIsolationProgram.cs";
    public const string DataIsolationRegistry = "backend/core/Activity/ActivityDataIsolationRegistry.cs";
    public const string CoreIntegrationContract = "backend/core/Activity/ActivityCoreIntegrationContract.cs";
    /// <summary>
    /// A trailing slash marks a folder rather than a file; every {code} path sits under this root.
    /// </summary>
    public const string WebActivityRoot = "apps/web/src/activities/{code}/";
    public const string WebIsolationIndex = "apps/web/src/activities/{code}/activity-isolation-index.ts";
    public const string WebIsolationMeta = "apps/web/src/activities/{code}/activity-isolation-meta.ts";
    public const string WebCoreIntegration = "apps/web/src/activities/{code}/integration/core-integration.ts";
    public const string LeakageGate = "scripts/isolation/leakage-gate.ps1";
    public const string HumanDocAr = "Docs/2026-09-29/00_MASTER/EXECUTION_PLAYBOOK_AR.md";

    /// <summary>
    /// Returns seven entries in fixed order: two backend files, four web paths for the code, then
    /// the doc.
    /// </summary>
    public static IReadOnlyList<string> RequiredForNewActivity(string code) =>
    [
        Taxonomy,
        PerCodeRegistry,
        WebActivityRoot.Replace("{code}", code, StringComparison.Ordinal),
        WebIsolationIndex.Replace("{code}", code, StringComparison.Ordinal),
        WebIsolationMeta.Replace("{code}", code, StringComparison.Ordinal),
        WebCoreIntegration.Replace("{code}", code, StringComparison.Ordinal),
        HumanDocAr,
    ];

    /// <summary>Order: domain pack → Web tree → API gate → regenerate → verify.</summary>
    public static IReadOnlyList<string> MaintenanceTouchOrder(string code) =>
    [
        "1) Domain pack only — backend/core/Activity/ActivityIsolationProgram.cs (no cross-pack edits unless pilot)",
        $"2) Web — {WebActivityRoot.Replace("{code}", code, StringComparison.Ordinal)}",
        "3) API gate — ActivityProfileApiGate + module catalog if new vertical prefix",
        "4) Regenerate — tools/gen-activity-dedicated-178.py / Master Loop when cycle screens change",
        "5) Verify — scripts/isolation/leakage-gate.ps1 + dotnet test ActivityPerCodeIsolation + host smoke for " + code,
    ];
}
