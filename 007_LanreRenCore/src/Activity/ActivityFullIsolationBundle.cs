namespace LanreRen.Core.Activity;

/// <summary>
/// Golden structural pattern for activity isolation — web bundle under
/// <c>apps/web/src/activities/{code}</c>.
/// </summary>
public static class ActivityFullIsolationBundle
{
    public const int BundleVersion = 1;

    /// <summary>Relative path from repo root to activity web bundle.</summary>
    public static string WebActivityRootRelative(string code) =>
        $"apps/web/src/activities/{code}";

    /// <summary>
    /// Every activity bundle must contain these paths, relative to the activity root.
    /// </summary>
    public static readonly string[] RequiredWebRelativeFiles =
    [
        "activity-isolation-index.ts",
        "api.ts",
        "activity-isolation-meta.ts",
        "permissions.ts",
        "isolation-manifest.json",
        "README.md",
        "integration/core-integration.ts",
        "database/tables.ts",
        "database/schema.md",
        "screens/ActivityIsolatedArea.tsx",
        "screens/ActivityDashboard.tsx"
    ];
}
