using LanreRen.Core.Activity;

namespace LanreRen.Core.Platform;

/// <summary>
/// Built-in 40-code Playwright pilot codes — reporting/legacy alias only. Canonical ids live on
/// <see cref="ActivityDoD100Closure.Wave1Codes"/>.
/// </summary>
public static class ActivityPlaywrightFortyCatalog
{
    /// <summary>Pilot pack size.</summary>
    public const int TargetCount = 40;

    /// <summary>
    /// These files belong to the 40-code pilot and are separate from the fleet fixture and spec.
    /// </summary>
    public const string FixtureRelativePath = "tests/e2e/playwright-40-activities.json";
    public const string SpecRelativePath = "tests/e2e/activity-playwright-40.spec.ts";

    /// <summary>Canonical pilot codes.</summary>
    public static IReadOnlyCollection<string> Codes => ActivityDoD100Closure.Wave1Codes;

    /// <summary>
    /// Count reads Wave1Count rather than Codes.Count, so the two can disagree if the closure class
    /// keeps them apart.
    /// </summary>
    public static int Count => ActivityDoD100Closure.Wave1Count;

    /// <summary>
    /// More than 40 pilot codes still meets target; only a shortfall fails.
    /// </summary>
    public static bool MeetsTarget => Count >= TargetCount;

    public static string FixturePath(string repoRoot) =>
        Path.Combine(repoRoot, FixtureRelativePath.Replace('/', Path.DirectorySeparatorChar));

    public static string SpecPath(string repoRoot) =>
        Path.Combine(repoRoot, SpecRelativePath.Replace('/', Path.DirectorySeparatorChar));
}
