/*
 * Builds file-system paths to documentation under a repository root: fixed files in Docs, files in
 * one archive folder, and per-activity folders. Activity lookup tries the go-live activities
 * folder first, then scans the productization activities folder, and finally falls back to the
 * archive's activities folder. Repo-root discovery walks up from a start path until marker folders
 * appear. Nothing is cached; only the lookup and root methods touch the disk, through existence
 * checks and directory enumeration.
 */
namespace LanreRen.Core.Platform;

/// <summary>
/// Central path helpers for the repository root (Mainloop + archived dated folders).
/// </summary>
public static class ErpDocsPaths
{
    /// <summary>
    /// ArchiveRoot and every path built from it (Activities, ArchiveFile, MasterLoop192, the UAT
    /// evidence files) sit under this folder name, so changing it moves all of them together.
    /// </summary>
    public const string ConsolidatedArchiveFolder = "2026-09-24-consolidated";

    public static string FinalGapsPlan(string repoRoot) =>
        Path.Combine(repoRoot, "Docs", "FINAL_GAPS_PLAN_AR.md");

    public static string FinalChecklist(string repoRoot) =>
        Path.Combine(repoRoot, "Docs", "FINAL_CHECKLIST_AR.md");

    public static string FinalExecutionLoop(string repoRoot) =>
        Path.Combine(repoRoot, "Docs", "FINAL_EXECUTION_LOOP_AR.md");

    public static string WorldClassGapAudit(string repoRoot) =>
        Path.Combine(repoRoot, "Docs", "WORLD_CLASS_GAP_AUDIT_AR.md");

    /// <summary>Claim path to world leader — draft until go-live sign-off.</summary>
    public static string WorldNumberOneFinalDeclaration(string repoRoot) =>
        Path.Combine(repoRoot, "Docs", "WORLD_NUMBER_ONE_FINAL_DECLARATION_AR.md");

    public static string MasterLoop192(string repoRoot) =>
        ArchiveFile(repoRoot, "TelriNia_192_Activities_Master_Loop_Core_Integration_Isolation.md");

    public static string ArchiveRoot(string repoRoot) =>
        Path.Combine(repoRoot, "Docs", "archive", ConsolidatedArchiveFolder);

    public static string Activities(string repoRoot) =>
        Path.Combine(ArchiveRoot(repoRoot), "activities");

    /// <summary>Productization activities (192 loop, UAT, …).</summary>
    public static string ProductizationActivitiesRoot(string repoRoot) =>
        Path.Combine(repoRoot, "Docs", "2026-09-29", "02_ACTIVITIES");

    /// <summary>Go-live evidence (LG-01..LG-07) — Docs/2026-10-01/02_ACTIVITIES/ACT-LG-*.</summary>
    public static string ProductizationActivitiesRoot20261001(string repoRoot) =>
        Path.Combine(repoRoot, "Docs", "2026-10-01", "02_ACTIVITIES");

    public static string? TryProductizationActivityDir(string repoRoot, string activityCode)
    {
        // The exact folder name "ACT-" + code is checked first, so a go-live folder wins over any
        // suffix match in the productization root.
        var golive = Path.Combine(ProductizationActivitiesRoot20261001(repoRoot), $"ACT-{activityCode}");
        if (Directory.Exists(golive))
        {
            return golive;
        }

        var root = ProductizationActivitiesRoot(repoRoot);
        if (!Directory.Exists(root))
        {
            return null;
        }

        // Returns the first folder whose name ends with "_" + code, ignoring case; for code
        // "UAT-01", a folder named "05_UAT-01" matches. Enumeration order is not guaranteed, so if
        // several folders match, which one is returned is not fixed.
        foreach (var dir in Directory.EnumerateDirectories(root))
        {
            if (Path.GetFileName(dir).EndsWith($"_{activityCode}", StringComparison.OrdinalIgnoreCase))
            {
                return dir;
            }
        }

        return null;
    }

    public static bool TryProductizationActivityFile(
        string repoRoot,
        string activityCode,
        string fileName,
        out string fullPath)
    {
        // When a folder is found but the file is missing, fullPath still holds the combined path
        // while the method returns false; it stays empty only when no folder is found.
        fullPath = string.Empty;
        var dir = TryProductizationActivityDir(repoRoot, activityCode);
        if (dir == null)
        {
            return false;
        }

        fullPath = Path.Combine(dir, fileName);
        return File.Exists(fullPath);
    }

    public static string ActivityFile(string repoRoot, string activityCode, string fileName)
    {
        if (TryProductizationActivityFile(repoRoot, activityCode, fileName, out var productized))
        {
            return productized;
        }

        // This fallback path is returned without checking that it exists, so callers always get a
        // path.
        return Path.Combine(Activities(repoRoot), activityCode, fileName);
    }

    public static string UatEvidence(string repoRoot) =>
        Path.Combine(ArchiveRoot(repoRoot), "UAT_WORKSPACE_3x3_EVIDENCE_AR.md");

    public static string Wave1UatEvidence(string repoRoot) =>
        Path.Combine(ArchiveRoot(repoRoot), "UAT_WAVE1_PILOTS_EVIDENCE_AR.md");

    public static string ArchiveFile(string repoRoot, string fileName) =>
        Path.Combine(ArchiveRoot(repoRoot), fileName);

    /// <summary>
    /// Requires backend/core and at least one of the other marker folders; backend/core alone is
    /// not enough.
    /// </summary>
    public static bool LooksLikeRepoRoot(string directory) =>
        Directory.Exists(Path.Combine(directory, "backend", "core")) &&
        (Directory.Exists(Path.Combine(directory, "apps", "web")) ||
         Directory.Exists(Path.Combine(directory, "Docs", "Mainloop")) ||
         Directory.Exists(Path.Combine(directory, "Docs", "activities")) ||
         Directory.Exists(ProductizationActivitiesRoot(directory)) ||
         Directory.Exists(Activities(directory)));

    public static string? TryResolveRepoRoot(string startPath)
    {
        // A null start path becomes empty, so the loop is skipped and null is returned.
        var dir = startPath ?? string.Empty;
        while (!string.IsNullOrEmpty(dir))
        {
            if (LooksLikeRepoRoot(dir))
            {
                return dir;
            }

            // At the file-system root GetParent returns null, the path becomes empty, and the loop
            // ends with null.
            dir = Directory.GetParent(dir)?.FullName ?? string.Empty;
        }

        return null;
    }
}
