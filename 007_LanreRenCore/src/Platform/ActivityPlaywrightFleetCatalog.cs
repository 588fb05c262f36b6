using LanreRen.Core.Activity;

namespace LanreRen.Core.Platform;

/// <summary>
/// Activities expanded into per-code Playwright fleet journeys. Generated from
/// <see cref="ActivityTaxonomy"/> so the list follows the taxonomy (no manual vertical list editing).
/// </summary>
public static class ActivityPlaywrightFleetCatalog
{
    /// <summary>
    /// Paths use forward slashes and are converted per platform by FixturePath and SpecPath; keep
    /// them relative to the repository root.
    /// </summary>
    public const string FixtureRelativePath = "tests/e2e/playwright-fleet-activities.json";
    public const string SpecRelativePath = "tests/e2e/activity-playwright-fleet.spec.ts";

    /// <summary>
    /// A fleet count above the official pack still meets target, because the comparison is
    /// at-least, not equality.
    /// </summary>
    public static int TargetCount => ActivityTaxonomy.OfficialPackCount;

    /// <summary>Number of fleet journey codes.</summary>
    public static int Count => Codes.Count;

    /// <summary>
    /// Codes is built once at type initialization, so taxonomy changes made after first access are
    /// not reflected in Count or MeetsTarget.
    /// </summary>
    public static bool MeetsTarget => Count >= TargetCount;

    /// <summary>
    /// With repoRoot "/src" on Linux this yields "/src/tests/e2e/playwright-fleet-activities.json";
    /// an absolute FixtureRelativePath would override repoRoot in Path.Combine.
    /// </summary>
    public static string FixturePath(string repoRoot) =>
        Path.Combine(repoRoot, FixtureRelativePath.Replace('/', Path.DirectorySeparatorChar));

    public static string SpecPath(string repoRoot) =>
        Path.Combine(repoRoot, SpecRelativePath.Replace('/', Path.DirectorySeparatorChar));

    /// <summary>Fleet journey codes (<c>tests/e2e/activity-playwright-fleet.spec.ts</c>).</summary>
    public static IReadOnlyList<string> Codes { get; } =
        ActivityTaxonomy.ForActivityPicker()
            .Select(n => n.Code)
            .OrderBy(c => c, StringComparer.OrdinalIgnoreCase)
            .ToArray();
}
