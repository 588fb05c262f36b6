/*
 * Builds per-activity navigation: six private cycle screen codes, a merge of those with authored
 * screens, and seven sidebar desk items whose screen codes follow the same ACT-<segment>-<KEY>
 * pattern.
 */
using LanreRen.Core;

namespace LanreRen.Core.Activity;

/// <summary>
/// Per-activity private cycle screens and sidebar desk rows.
/// </summary>
public static class ActivityPersonalityNavigation
{
    public static IReadOnlyList<string> PrivateCycleScreens(string activityCode)
    {
        // Hyphens become underscores, so a normalized code "x-y" yields screens such as
        // ACT-x_y-DASH; a blank result yields no screens.
        var seg = ActivityTaxonomy.Normalize(activityCode).Replace('-', '_');
        if (seg.Length == 0)
        {
            return Array.Empty<string>();
        }

        return new[]
        {
            "ACT-" + seg + "-DASH",
            "ACT-" + seg + "-OPS",
            "ACT-" + seg + "-QUEUE",
            "ACT-" + seg + "-REVIEW",
            "ACT-" + seg + "-REPORT",
            "ACT-" + seg + "-CLOSE",
        };
    }

    public static IReadOnlyList<string> MergePrivateCycle(string activityCode, IEnumerable<string> authored)
    {
        // Authored entries come first, so on case-insensitive duplicates the authored spelling and
        // position are kept. Blank entries are dropped.
        return authored.Concat(PrivateCycleScreens(activityCode))
            .Where(static s => !string.IsNullOrWhiteSpace(s))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public static IReadOnlyList<NavigationItem> PrivateSidebarDesks(ActivityProfile profile)
    {
        var code = ActivityTaxonomy.Normalize(profile.Code);
        // A blank Arabic or English name falls back to the normalized code, so labels are never
        // built from an empty name.
        var ar = string.IsNullOrWhiteSpace(profile.NameAr) ? code : profile.NameAr;
        var en = string.IsNullOrWhiteSpace(profile.NameEn) ? code : profile.NameEn;
        // Dedicated-shell activities all sit under one menu; others use their primary vertical
        // menu, or home when that is null.
        var menuId = ActivityDedicatedRegistry.IsDedicatedShell(code)
            ? "activity_dedicated"
            : ActivitySidebarMetrics.ResolvePrimaryVerticalMenu(profile) ?? "home";
        // Each desk gets the id code__key and a screen code with the key upper-cased, and the
        // English label is passed twice.
        return new[]
        {
            ("dash", "لوحة " + ar, en + " dashboard"),
            ("ops", "تشغيل " + ar, en + " operations"),
            ("queue", "طابور " + ar, en + " queue"),
            ("review", "مراجعة " + ar, en + " review"),
            ("exceptions", "استثناءات " + ar, en + " exceptions"),
            ("reports", "تقارير " + ar, en + " reports"),
            ("close", "إقفال " + ar, en + " close"),
        }.Select(d => new NavigationItem(
            code + "__" + d.Item1,
            menuId,
            "ACT-" + code.Replace('-', '_') + "-" + d.Item1.ToUpperInvariant(),
            d.Item2,
            d.Item3,
            d.Item3)).ToArray();
    }
}
